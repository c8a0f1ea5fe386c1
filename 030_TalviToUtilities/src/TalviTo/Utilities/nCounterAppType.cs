/*
 * Names three application kinds; values run zero to two in declared order.
 */
namespace TalviTo.Utilities {
	public enum nCounterAppType {
		PrepStation,
		DigitialAnalyzer,
		Gen3
	};
 
}
