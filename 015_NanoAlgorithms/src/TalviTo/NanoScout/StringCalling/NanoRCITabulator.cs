/*
 * Tracks how much each code's valid count grows during one FOV. It takes a snapshot of every
 * ValidCount, lets processing change the counts, then stores each difference in that code's
 * per-FOV sorted list under the FOV ID. Calls go AssertValidCountsPerFovReady, then
 * RecordValidCountsBefore, then CalculateAndApplyIncrements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalviTo.IO;

namespace TalviTo.NanoScout.StringCalling
{
	internal class NanoRCITabulator : IDisposable
	{
	  private SortedList m_LaneCodeList;
	  private int[] m_ValidCountsBefore;

	  public NanoRCITabulator(SortedList codes)
	  {
	    m_LaneCodeList    = codes;
	    m_ValidCountsBefore = null;
	  }

      public void Dispose()
      {
	Dispose(true);
	GC.SuppressFinalize(this);
      }

      protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
      {
	if (disposing)
	  ReleaseManaged();
      }

      private void ReleaseManaged()
      {
	m_ValidCountsBefore = null;
      }

	public void AssertValidCountsPerFovReady()
	{
	  // Only the first code is checked, and lists are created for all codes when it has none.
	  if (m_LaneCodeList.Count > 0)
	  {
	    NanoCode code = (NanoCode) m_LaneCodeList.GetByIndex(0);
	    if (code != null && code.ValidCountsPerFov == null)
	    {
	      int i;
	      for (i = 0; i < m_LaneCodeList.Count; ++i)
	      {
		code = (NanoCode) m_LaneCodeList.GetByIndex(i);
		code.ValidCountsPerFov = new SortedList<int, int>();
	      }
	    }
	  }
	}

	public void RecordValidCountsBefore()
	{
	  // The snapshot is indexed by list position, so the code list must not change before the
	  // increments are applied.
	  m_ValidCountsBefore = new int[m_LaneCodeList.Count];

	  for (int i = 0; i < m_LaneCodeList.Count; ++i)
	  {
	    NanoCode code                 = (NanoCode) m_LaneCodeList.GetByIndex(i);
	    m_ValidCountsBefore[i]        = code.ValidCount;
	  }
	}

	public void CalculateAndApplyIncrements(int fovID)
	{
	  int i;
	  for (i = 0; i < m_LaneCodeList.Count; ++i)
	  {
	    NanoCode code               = (NanoCode) m_LaneCodeList.GetByIndex(i);
	    // Example: a ValidCount of 12 at the snapshot and 15 now stores 3 for this FOV. Add throws
	    // if this FOV ID is already recorded for the code.
	    int deltaValidCount         = code.ValidCount - m_ValidCountsBefore[i];

	    var validCountsPerFov = code.ValidCountsPerFov;
	    validCountsPerFov.Add(fovID, deltaValidCount);
	  }
	}
	}
}
