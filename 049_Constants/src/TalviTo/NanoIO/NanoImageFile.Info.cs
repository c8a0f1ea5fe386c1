using System;
using System.Collections.Generic;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;

namespace TalviTo.NanoIO
{
	public partial class NanoImageFile
	{
		// Fills the metadata from a page's tags as NanoImageWriter writes them:
		// Software, DateTime, Comments, and one ASCII entry per ScanInputTags parameter.
		private unsafe bool GetNanoImageInfo(TiffImage* image, NanoImageMetaData metaData)
		{
			if (image == null || metaData == null)
				return false;
			metaData.FileName = this.m_FileName;
			foreach (KeyValuePair<int, object> tag in image->Tags)
			{
				// Only string-valued tags are used; any tag holding another value type is skipped.
				string text = tag.Value as string;
				if (text == null)
					continue;
				if (tag.Key == (int)TiffDE_Tag.Software)
					metaData.Software = text;
				else if (tag.Key == (int)TiffDE_Tag.DateTime)
					metaData.DateTime = text;
				else if (tag.Key == (int)TiffDE_Tag.Comments)
					metaData.Comments = text;
				else if (Enum.IsDefined(typeof(ScanInputTags), tag.Key))
				{
					string name = ((ScanInputTags)tag.Key).ToString();
					metaData.NanoParameters.Add(new NanoParameter(ParameterType.String, "", name, name, text, "", "", "", false));
				}
			}
			return true;
		}
	}
}
