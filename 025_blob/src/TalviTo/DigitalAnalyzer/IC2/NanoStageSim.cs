/*
 * Models the stage for the scanner simulation: it holds the current coordinate Now that
 * NanoScannerSim reads and writes, scores focus sweeps and sleeps to mimic hardware delays. Focus
 * walks Z from zMin in steps of the focus parameters' step size. It scores each slice on a
 * Gaussian curve centred on the fixed expected Z, or, once a lane has been Set, on the Z of the
 * lane's FOV nearest the current XY position. SimulateHardwareTime scales every sleep by the
 * SimulationKey's scan speed settings.
 */
using System;

using nCounterHW.Shared.Types;

using TalviTo.AnalyzerLib;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;

namespace TalviTo.DigitalAnalyzer.IC2
{
	public class NanoStageSim
	{
		private double						m_ExpZ;
		private double						m_ExpScore;
		private double						m_ExpFocalTol;
		private double						m_NoisePct;
		private System.Random				m_NoiseRnd;

		private NanoLane					m_Lane;
		private AutoFocusParams				m_FocusParams;
		private NanoCoordinate				m_Now;
		private SimulationKey				m_SimKey;

		public						NanoStageSim(SimulationKey simKey)
		{
			m_SimKey				= simKey;
			// Default focus model: peak score 30 at Z 2323, a curve width of 0.5, and up to 5% of
			// the peak added as noise.
			m_ExpZ					= 2323.0;
			m_ExpScore				= 30.0;
			m_ExpFocalTol			= 0.5;
			m_NoisePct				= 0.05;
			m_NoiseRnd				= new System.Random();

			m_Lane					= null;
			m_FocusParams			= null;
			m_Now					= new NanoCoordinate();
		}

		public AutoFocusParams		FocusParams									{ get { return m_FocusParams; } set { m_FocusParams = value; } }

		public NanoCoordinate		Now											{ get { return m_Now; } set { m_Now = value; } }

		public double				ExpFocalTol									{ get { return m_ExpFocalTol; } set { m_ExpFocalTol = value; } }

		public double				ExpScore									{ get { return m_ExpScore; } set { m_ExpScore = value; } }

		public void
		Apply(SimulationKey simKey)
		{
			m_SimKey							= simKey;
		}

		public void
		Set(NanoLane lane)
		{
			m_Lane				= lane;
		}

		public double
		ExpZ
		{
			get { return m_ExpZ; }
			set { m_ExpZ = value; }
		}

		public void
		SimulateHardwareTime(int waitMS)
		{
			// With the speed-up enabled, the percentage trims the sleep: 200 ms at 75 percent
			// becomes 200*25/100 = 50 ms, 100 percent skips it, and values above 100 give a
			// negative result that is clamped to 0.
			if (! m_SimKey.InfiniteScanSpeedEnabled)
			{
				System.Threading.Thread.Sleep(waitMS);
			}
			else if (m_SimKey.InfiniteScanSpeedPercent == 100)
			{
				return;
			}
			else
			{
				int modWaitMS						= waitMS*(100 - m_SimKey.InfiniteScanSpeedPercent)/100;
				if (modWaitMS < 0)
				{
					modWaitMS					= 0;
				}
				
				System.Threading.Thread.Sleep(modWaitMS);
			}
			
		}								// SimulateHardwareTime

		/// <summary>
		/// x and y are ignored. At z 2323 the score is 30 plus up to 1.5 of noise; at 2323.5 the
		/// curve gives exp(-0.5), about 0.61, so about 18.2 plus noise.
		/// </summary>
		private double
		Score(double x, double y, double z)
		{
			double dzMeas			= z - m_ExpZ;
			double scorePct			= Math.Exp(-1.0 * (dzMeas * dzMeas) / (2.0 * m_ExpFocalTol * m_ExpFocalTol));

			double noisePct			= m_NoisePct * m_NoiseRnd.NextDouble();

			return					m_ExpScore * (scorePct + noisePct);
		}                                                                					// Score

		private double
		ScoreFromLane(NanoFovMetrix fov, double zNow)
		{
			// Held false, so lane-based scores carry no noise and repeat exactly for the same Z.
			bool bIsAging = false;

			double dzMeas			= zNow - fov.Coords.Z;
			double scorePct			= Math.Exp(-1.0 * (dzMeas * dzMeas) / (2.0 * m_ExpFocalTol * m_ExpFocalTol));

			double noisePct			= bIsAging ? m_NoisePct * m_NoiseRnd.NextDouble() : 0.0;

			return					m_ExpScore * (scorePct + noisePct);
		}                                                                					// ScoreFromLane

		public IRESULT
		Focus(double zMin, double zMax, AutoFocusResults results)
		{
			double maxScore				= 0.0;
			double pos					= zMin;
			// For example, zMin 2300, zMax 2340 and step 2 give 1 + 20 = 21 slices at 2300, 2302
			// and so on up to 2340; a remainder smaller than one step is dropped.
			int numSlices				= 1 + (int)((zMax - zMin) / m_FocusParams.stepSize);
			results.sliceArray			= new AFSliceResults[numSlices];
			NanoFovMetrix closestFov	= null;

			if (m_Lane != null)
			{
				closestFov				= FindNearestFov(m_Now);
				if (closestFov == null)
				{
					// A lane with no FOVs gives no nearest FOV, so the sweep fails before any
					// slice is filled.
					return IRESULT.FAIL;
				}
			}

			for (int iSlice = 0; iSlice < numSlices; iSlice++)
			{
				double score			= 0.0;

				if (m_Lane != null)
				{
					score				= ScoreFromLane(closestFov, pos);
				}
				else
				{
					score				= Score(0.0, 0.0, pos);
				}
				
				// The strict comparison keeps the earliest slice on ties, and bestScoreIndex is
				// only written when a score exceeds 0.
				if (score > maxScore)
				{
					maxScore			= score;
					results.bestScoreIndex = iSlice;
				}

				results.sliceArray[iSlice] 			= new AFSliceResults();
				results.sliceArray[iSlice].score		= score;
				results.sliceArray[iSlice].z			= pos;

				SimulateHardwareTime((int)m_FocusParams.exposureTime);

				pos				+= m_FocusParams.stepSize;
			}

			return IRESULT.OK;
		}

		private NanoFovMetrix
		FindNearestFov(NanoCoordinate pos)
		{
			NanoFovMetrix closestFov		= null;
			double shortestDistSq			= double.MaxValue;

			foreach (NanoFovMetrix fov in m_Lane.FovList.Values)
			{
				double dx					= fov.Coords.X - pos.X;
				double dy					= fov.Coords.Y - pos.Y;
				// Distance uses X and Y only; at equal distances, the FOV enumerated first is
				// kept.
				double distSq				= (dx * dx) + (dy * dy);
				if (distSq < shortestDistSq)
				{
					closestFov				= fov;
					shortestDistSq			= distSq;
				}
			}

			return closestFov;
		}
	}
}
