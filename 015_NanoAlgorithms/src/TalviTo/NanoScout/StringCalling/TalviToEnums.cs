/*
 * Declares ICCC status codes and two intensity-reporting choices; ICCC_Applied and ICCC_Failed
 * reuse the Success and Failure values, so they compare equal.
 */
namespace TalviTo.NanoScout.StringCalling
{
	#region "SpotIdentification"
	//=============================================================================
	/// <summary>
	/// SpotIdentification
	/// </summary>
	//=============================================================================

	//-----------------------------------------------------------------------------
	/// <summary>
	/// Statuses used to report back ICCC settings
	/// </summary> 
	//-----------------------------------------------------------------------------
	public enum ICCCReturnState
	{
		/// <summary>
		/// Positive means success, zero means undefined and each negative is a failure kind, so a
		/// test for below zero catches every failure.
		/// </summary>
		Success			=	 1,
		Undefined		=	 0,
		Failure			=	-1,
		InvliadInput	=	-2, 
		DataOutOfBounds	=	-3,
		ICCC_Applied = Success,
		ICCC_Failed = Failure
	}
	#endregion
    #region "InformativenessMetric"
	//=============================================================================
	/// <summary>
	/// InformativenessMetric
	/// </summary>
	//=============================================================================

    public enum NIPIntensityMetric
    {
        ADU = 0,
        PEPMS = 1
    }

    public enum NIPIntensityRelation
    {
		/// <summary>
		/// These take implicit values 0, 1 and 2 in order, so reordering changes any stored value.
		/// </summary>
		Absolute,
		Percent,
		StandardDeviations,
    }
    #endregion

}
