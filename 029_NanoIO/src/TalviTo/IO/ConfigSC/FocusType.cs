namespace TalviTo.IO.ConfigSC
{
	// Focus algorithm a key's AlgType selects.
	public enum FocusType
	{
		OEM = 0,
		NanoStep,
		EdgeDetectAvgFilter,
		DAC,
		/// <summary>
		/// StepByStep is only a second name for NanoStep (value 1); it does not select a fifth
		/// algorithm.
		/// </summary>
		StepByStep = NanoStep
	}
}
