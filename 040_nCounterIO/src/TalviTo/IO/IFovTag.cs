/*
 * Adds an integer FovID and a Fov key to the lane tag contract.
 */
using System;


namespace TalviTo.IO
{
	public interface IFovTag : TalviTo.IO.ILaneTag
	{
		Int32 FovID
		{
			get;
			set;
		}// FovID
		
		String ToFovKey();
	}// IFovTag
}// TalviTo.IO
