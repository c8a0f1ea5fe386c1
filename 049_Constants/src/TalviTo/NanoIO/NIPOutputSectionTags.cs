/*
 * Builds a fixed list of algorithm-imaging output parameters. The constructor fills m_Tags with 24
 * NanoParameter entries. All of them share one section string, and each passes its tag as both the
 * third and fourth constructor argument and false as the last one. The first four entries are Int
 * and the remaining twenty are Double, and list order is the order of the Add calls. Dispose
 * empties the list, so read the entries before disposing.
 */
using System;
using System.Collections;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;

namespace TalviTo.NanoIO
{
	/// <summary>
	/// The list is filled once in the constructor, and nothing in this class changes it again until
	/// Dispose clears it.
	/// </summary>
	public class NIPOutputSectionTags : IDisposable
	{
		/// <summary>
		/// Public and mutable, so callers can read, reorder or replace the list directly; every
		/// element the constructor adds is a NanoParameter.
		/// </summary>
		public ArrayList m_Tags;
		

		public NIPOutputSectionTags()
		{
			NanoParameter entry;
			string section;			
			// Channel suffixes appended to "AIMObserved" further down, giving the tags
			// AIMObservedB, AIMObservedG, AIMObservedY and AIMObservedR in that order.
			string[] AIMObserved = { "B", "G", "Y", "R" };

			m_Tags = new System.Collections.ArrayList();
			// Computed once and reused, so every entry in m_Tags carries the same section value.
			section = NanoIO.Constants.ConfigSectionTags.AlgImaging.ToString();

			// -- FOV
			string defaultvalue;
			string tag;
			tag = NIPOutputTags.fov.ToString();
			defaultvalue = "0";
			// Integer entry whose single default string "0" fills all four value slots; most
			// entries below follow this same pattern with "0" or "0.0".
			entry = new NanoParameter(
				ParameterType.Int,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			// Add appends, so list indexes follow build order: fov sits at 0, registered at 1,
			// fiducialCount at 2 and FovClass at 3.
			m_Tags.Add(entry);

			// -- registered
			tag = NIPOutputTags.registered.ToString();
			defaultvalue = "0";
			entry = new NanoParameter(
				ParameterType.Int,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- fiducialCount
			tag = NIPOutputTags.fiducialCount.ToString();
			defaultvalue = "0";
			entry = new NanoParameter(
				ParameterType.Int,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- FovClass
			string upper;
			string lower;
			tag = NIPOutputTags.FovClass.ToString();
			upper = "0";
			// FovClass is the one entry with two different strings: "1" (held in lower) fills the
			// fifth and sixth arguments, and "0" (held in upper) fills the seventh and eighth.
			lower = "1";
			entry = new NanoParameter(
				ParameterType.Int,
				section,
				tag,
				tag,
				lower,
				lower,
				upper,
				upper,
				false
			);
			m_Tags.Add(entry);
			
			// -- BackgroundLaplacianStdB
			tag = NIPOutputTags.BackgroundLaplacianStdB.ToString();
			// From here on every entry is Double with "0.0". Each group repeats for channels B, G,
			// Y, R: Laplacian std at indexes 4 to 7, intensity average at 8 to 11, and intensity
			// std at 12 to 15.
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundLaplacianStdG
			tag = NIPOutputTags.BackgroundLaplacianStdG.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundLaplacianStdY
			tag = NIPOutputTags.BackgroundLaplacianStdY.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundLaplacianStdR
			tag = NIPOutputTags.BackgroundLaplacianStdR.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityAvgB
			tag = NIPOutputTags.BackgroundIntensityAvgB.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityAvgG
			tag = NIPOutputTags.BackgroundIntensityAvgG.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityAvgY
			tag = NIPOutputTags.BackgroundIntensityAvgY.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityAvgR
			tag = NIPOutputTags.BackgroundIntensityAvgR.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityStdB
			tag = NIPOutputTags.BackgroundIntensityStdB.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityStdG
			tag = NIPOutputTags.BackgroundIntensityStdG.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- BackgroundIntensityStdY
			tag = NIPOutputTags.BackgroundIntensityStdY.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);
			
			// -- BackgroundIntensityStdR
			tag = NIPOutputTags.BackgroundIntensityStdR.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);

			// -- AIMObserved(B,G,Y,R)
			foreach(string letter in AIMObserved)
			{
				// These four tags come from concatenation rather than NIPOutputTags, so this
				// spelling is their only source here; they land at indexes 16 to 19.
				tag = "AIMObserved"+letter;
				defaultvalue = "0.0";
				entry = new NanoParameter(
					ParameterType.Double,
					section,
					tag,
					tag,
					defaultvalue,
					defaultvalue,
					defaultvalue,
					defaultvalue,
					false
				);
				m_Tags.Add(entry);
			}

			// -- FiducialLocalizationPopAvg
			tag = NIPOutputTags.FiducialLocalizationPopAvg.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);
			
			// -- FiducialNIRPctAvgDevPopAvg
			tag = NIPOutputTags.FiducialNIRPctAvgDevPopAvg.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);
			
			// -- FiducialNIRPctStdDevPopAvg
			tag = NIPOutputTags.FiducialNIRPctStdDevPopAvg.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
				ParameterType.Double,
				section,
				tag,
				tag,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				defaultvalue,
				false
			);
			m_Tags.Add(entry);
			
			// -- FocusQuality
			tag = NIPOutputTags.FocusQuality.ToString();
			defaultvalue = "0.0";
			entry = new NanoParameter(
					ParameterType.Double,
					section,
					tag,
					tag,
					defaultvalue,
					defaultvalue,
					defaultvalue,
					defaultvalue,
					false
				);
			m_Tags.Add(entry);
		}

		/// <summary>
		/// Does work only when disposing is true; with false it touches nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_Tags != null)
				{
					// Clearing drops the list's references to the entries, so anyone still holding
					// m_Tags afterwards sees an empty list.
					m_Tags.Clear();
					IDisposable disposableTags = this.m_Tags as IDisposable;
					if (disposableTags != null)
					{
						disposableTags.Dispose();
					}
				}
			}
		}

		public void Dispose()
		{
			// Runs the managed cleanup, then tells the garbage collector that no finalizer call is
			// needed for this object.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
