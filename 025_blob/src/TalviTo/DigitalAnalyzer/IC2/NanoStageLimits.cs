/*
 * Holds lower and upper bounds for the X, Y and Z stage axes and checks positions against them.
 * CheckLimits on a coordinate tests X, then Y, then Z, and returns the first failing axis's own
 * out-of-bounds code, leaving a readable message in Error. Error is only written on failure, so
 * after a passing check it can still hold an older message.
 */
using System;

namespace TalviTo.DigitalAnalyzer.IC2
{
	public class NanoStageLimits : ICloneable
	{
		private string				m_Error;
		
		private NanoMotorLimit		m_XLimit;
		private NanoMotorLimit		m_YLimit;
		private NanoMotorLimit		m_ZLimit;
		
		public						NanoStageLimits()
		{
			m_XLimit				= new NanoMotorLimit();
			m_YLimit				= new NanoMotorLimit();
			m_ZLimit				= new NanoMotorLimit();
		}
		
		/// <summary>
		/// Builds new NanoMotorLimit objects from the source's, so the new instance's limits are
		/// separate objects; Error is not carried over.
		/// </summary>
		public						NanoStageLimits(NanoStageLimits info)
		{
			m_XLimit				= new NanoMotorLimit(info.m_XLimit);
			m_YLimit				= new NanoMotorLimit(info.m_YLimit);
			m_ZLimit				= new NanoMotorLimit(info.m_ZLimit);
		}
		
		public object	Clone()
		{
			return new NanoStageLimits(this);
		}

		public string	Error											{ get { return m_Error; } }
		
		public NanoMotorLimit
						XLimit											{ get { return m_XLimit; } set { m_XLimit = value; } }
		
		public NanoMotorLimit
						YLimit											{ get { return m_YLimit; } set { m_YLimit = value; } }
		
		public NanoMotorLimit
						ZLimit											{ get { return m_ZLimit; } set { m_ZLimit = value; } }

		public IRESULT
		CheckLimits(TalviTo.IO.NanoCoordinate position)
		{
			IRESULT iRes				= IRESULT.OK;

			if (position == null)
			{
				m_Error					= string.Format("Invalid stage position (null).");
				return IRESULT.FAIL;
			}
			
			iRes						= CheckLimits(StageAxisType.X, position.X);
			if (iRes != IRESULT.OK)
			{
				return iRes;
			}
			
			iRes						= CheckLimits(StageAxisType.Y, position.Y);
			if (iRes != IRESULT.OK)
			{
				return iRes;
			}
			
			iRes						= CheckLimits(StageAxisType.Z, position.Z);
			if (iRes != IRESULT.OK)
			{
				return iRes;
			}		

			return IRESULT.OK;
		}																						// CheckLimits

		public IRESULT
		CheckLimits(StageAxisType nAxisType, double position)
		{
			NanoMotorLimit limit		= GetLimit(nAxisType);
			// An axis value other than X, Y or Z yields a generic FAIL rather than an
			// out-of-bounds code, with Error set by GetLimit.
			if (limit == null)
			{
				return IRESULT.FAIL;
			}
			else if (position < limit.Lower || position > limit.Upper)
			{
				// Bounds are inclusive: with a Z upper limit of 5300, 5300 passes, while 5300.1
				// returns ZOutOfBoundsError with a message quoting 5300.1, 0.0 and 5300.0. A NaN
				// position fails both comparisons and so passes.
				m_Error 				= string.Format("Stage {0} position {1:0.0} is not between {2:0.0} and {3:0.0}.",
														nAxisType, position, limit.Lower, limit.Upper);
				return GetOutOfBoundsError(nAxisType);
			}

			return IRESULT.OK;
		}						// CheckLimits

		public NanoMotorLimit
		GetLimit(StageAxisType nAxisType)
		{
			if (nAxisType == StageAxisType.X)					return m_XLimit;
			else if (nAxisType == StageAxisType.Y)				return m_YLimit;
			else if (nAxisType == StageAxisType.Z)				return m_ZLimit;
			else
			{
				m_Error				= string.Format("Invalid motor type.");
				return null;
			}
		}																						// GetLimit

		public static IRESULT
		GetOutOfBoundsError(StageAxisType nAxisType)
		{
			if (nAxisType == StageAxisType.X)					return IRESULT.XOutOfBoundsError;
			else if (nAxisType == StageAxisType.Y)				return IRESULT.YOutOfBoundsError;
			else if (nAxisType == StageAxisType.Z)				return IRESULT.ZOutOfBoundsError;
			else 												return IRESULT.OutOfBoundsError;
		}						// GetOutOfBoundsError
	}
}
