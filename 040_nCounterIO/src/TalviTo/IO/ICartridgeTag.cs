/*
 * Requires an integer Date, a CartridgeID string and a method that renders a cartridge key.
 */
using System;


namespace TalviTo.IO
{
	public interface ICartridgeTag
	{
		Int32 Date
		{
			get;
			set;
		}// Date
		
		String CartridgeID
		{
			get;
			set;
		}// CartridgeID
		
		String ToCartridgeKey();
	}// ICartridgeTag
}// TalviTo.IO
