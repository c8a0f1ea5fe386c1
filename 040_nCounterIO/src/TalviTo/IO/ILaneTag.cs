/*
 * Extends the cartridge tag with an integer LaneID and a lane key.
 */
using System;


namespace TalviTo.IO
{
	public interface ILaneTag : TalviTo.IO.ICartridgeTag
	{
		Int32 LaneID
		{
			get;
			set;
		}// LaneID
		
		String ToLaneKey();
	}// ILaneTag
}// TalviTo.IO
