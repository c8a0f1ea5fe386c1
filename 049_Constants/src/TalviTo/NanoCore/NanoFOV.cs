/*
 * NanoFOV holds one field of view: its IDs, registration flag, tag, algorithm options, group and
 * fiducial counters, and four ArrayLists of channels, fiducials, groups and reporters. The copy
 * constructor clones channels and reporters element by element. It copies the fiducial and group
 * lists shallowly, so their elements stay shared with the source. Options and tag are shared by
 * reference. Cleanup runs Dispose, then Dispose(true), then DisposeContents, which passes each
 * list to NanoMalloc.DeleteContents and then clears it.
 */
using System;
using System.Collections;
using TalviTo.NanoIO.Utilities;
namespace TalviTo.NanoCore
{
	public class NanoFOV : ICloneable, IDisposable
	{
		public NanoFOV(NanoFOV nanofov)
		{
			this.m_ID = nanofov.m_ID;
			this.m_ClassID = nanofov.m_ClassID;
			this.m_FiducialCount = nanofov.m_FiducialCount;
			this.m_Registered = nanofov.m_Registered;
			// The tag and the algorithm options are copied as references, so the clone and the
			// source point at the same objects.
			this.m_Tag = nanofov.m_Tag;
			this.m_AlgOptions = nanofov.m_AlgOptions;
			this.m_BaseChannelIndex = nanofov.m_BaseChannelIndex;
			this.m_InitialGroupCount = nanofov.m_InitialGroupCount;
			this.m_FinalGroupCount = nanofov.m_FinalGroupCount;
			this.m_InitialFiducialCount = nanofov.m_InitialFiducialCount;
			this.m_FinalFiducialCount = nanofov.m_FinalFiducialCount;
			// A fiducial or group list of the source is copied as a new list of the same
			// references, and its elements stay shared with the source; a null source list becomes
			// an empty list here.
			this.m_Fiducials = (nanofov.m_Fiducials != null) ? new ArrayList(nanofov.m_Fiducials) : new ArrayList();
			this.m_Groups = (nanofov.m_Groups != null) ? new ArrayList(nanofov.m_Groups) : new ArrayList();
			ArrayList channels = nanofov.m_Channels;
			// The copy always gets a non-null channel list, even when the source still has the
			// null one left by the parameterless constructor.
			this.m_Channels = new ArrayList();
			if (channels != null)
			{
				foreach (NanoChannel channel in channels)
				{
					// Each channel gets its own clone, and a null entry stays null, so the clone's
					// list has the same length and order as the source's.
					this.m_Channels.Add(channel?.Clone());
				}
			}
			ArrayList reporters = nanofov.m_Reporters;
			this.m_Reporters = new ArrayList();
			if (reporters != null)
			{
				foreach (NanoReporter reporter in reporters)
				{
					this.m_Reporters.Add(reporter?.Clone());
				}
			}
		}

		public NanoFOV()
		{
			this.m_ID = 0;
			this.m_ClassID = 0;
			this.m_FiducialCount = 0;
			this.m_Registered = false;
			// Channels start as null while the other lists start empty; AddChannel and AddChannels
			// create the list on first use, and GetChannelCount reports 0 until then.
			this.m_Channels = null;
			this.m_Fiducials = new ArrayList();
			this.m_Groups = new ArrayList();
			this.m_Reporters = new ArrayList();
			this.m_AlgOptions = null;
			this.m_Tag = null;
			this.m_BaseChannelIndex = 2;
			this.m_InitialGroupCount = 0;
			this.m_FinalGroupCount = 0;
			this.m_InitialFiducialCount = 0;
			this.m_FinalFiducialCount = 0;
		}

		public virtual object CloneObject()
		{
			return this.Clone();
		}

		/// <summary>
		/// Interface callers go through the virtual CloneObject, so a subclass that overrides
		/// CloneObject also changes what ICloneable.Clone returns.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.CloneObject();
		}

		public virtual NanoFOV Clone()
		{
			return new NanoFOV(this);
		}

		private void DisposeContents()
		{
			ArrayList channels = this.m_Channels;
			if (channels != null)
			{
				// Elements are handed to NanoMalloc.DeleteContents before the list is cleared. The
				// as-check that follows disposes the list itself only when its runtime type is an
				// ArrayList subclass that implements IDisposable.
				NanoMalloc.DeleteContents(channels);
				this.m_Channels.Clear();
				IDisposable disposable = this.m_Channels as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			ArrayList fiducials = this.m_Fiducials;
			if (fiducials != null)
			{
				NanoMalloc.DeleteContents(fiducials);
				this.m_Fiducials.Clear();
				IDisposable disposable = this.m_Fiducials as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			ArrayList groups = this.m_Groups;
			if (groups != null)
			{
				NanoMalloc.DeleteContents(groups);
				this.m_Groups.Clear();
				IDisposable disposable = this.m_Groups as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			ArrayList reporters = this.m_Reporters;
			if (reporters != null)
			{
				NanoMalloc.DeleteContents(reporters);
				this.m_Reporters.Clear();
				IDisposable disposable = this.m_Reporters as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			// The tag is disposed only when it implements IDisposable; the algorithm options are
			// never disposed here.
			IDisposable disposableTag = this.m_Tag as IDisposable;
			if (disposableTag != null)
			{
				disposableTag.Dispose();
			}
		}

		public NanoAlgorithmOptions GetAlgorithmOptions()
		{
			return this.m_AlgOptions;
		}

		public void SetAlgorithmOptions(NanoAlgorithmOptions value)
		{
			this.m_AlgOptions = value;
		}

		public int GetClassID()
		{
			return this.m_ClassID;
		}

		public void SetClassID(int value)
		{
			this.m_ClassID = value;
		}

		public int GetID()
		{
			return this.m_ID;
		}

		public void SetID(int value)
		{
			this.m_ID = value;
		}

		public int GetFiducialCount()
		{
			ArrayList fiducials = this.m_Fiducials;
			// The stored count is used only while the fiducial list is null, for example after
			// SetFiducials(null). With a list of 3 entries, SetFiducialCount(5) still leaves this
			// returning 3.
			return (fiducials == null) ? this.m_FiducialCount : fiducials.Count;
		}

		public void SetFiducialCount(int value)
		{
			this.m_FiducialCount = value;
		}

		public bool GetRegistered()
		{
			return this.m_Registered;
		}

		public void SetRegistered(bool value)
		{
			this.m_Registered = value;
		}

		public object GetTag()
		{
			return this.m_Tag;
		}

		public void SetTag(object value)
		{
			this.m_Tag = value;
		}

		public ArrayList GetChannels()
		{
			return this.m_Channels;
		}

		public void AddChannels(ArrayList value)
		{
			if (this.m_Channels == null)
			{
				this.m_Channels = new ArrayList();
			}
			this.m_Channels.AddRange(value);
		}

		public NanoChannel GetChannel(int index)
		{
			ArrayList channels = this.m_Channels;
			NanoChannel result;
			// An index at or past the end, or a null channel list, gives null instead of an
			// exception.
			if (channels != null && index < channels.Count)
			{
				result = (NanoChannel)this.m_Channels[index];
			}
			else
			{
				result = null;
			}
			return result;
		}

		public void AddChannel(NanoChannel value)
		{
			if (this.m_Channels == null)
			{
				this.m_Channels = new ArrayList();
			}
			this.m_Channels.Add(value);
		}

		public int GetChannelCount()
		{
			ArrayList channels = this.m_Channels;
			int result;
			if (channels != null)
			{
				result = channels.Count;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public int GetWidth()
		{
			ArrayList channels = this.m_Channels;
			if (channels != null && channels.Count > 0)
			{
				// Width and height come from channel 0's original image, and are 0 when there is
				// no channel or no such image.
				NanoImage imageOriginal = this.GetChannel(0).m_ImageOriginal;
				if (imageOriginal != null)
				{
					return imageOriginal.Width;
				}
			}
			return 0;
		}

		public int GetHeight()
		{
			ArrayList channels = this.m_Channels;
			if (channels != null && channels.Count > 0)
			{
				NanoImage imageOriginal = this.GetChannel(0).m_ImageOriginal;
				if (imageOriginal != null)
				{
					return imageOriginal.Height;
				}
			}
			return 0;
		}

		public void AddFiducial(NanoSpot[] fid)
		{
			if (this.m_Fiducials == null)
			{
				this.m_Fiducials = new ArrayList();
			}
			// Each call adds one entry, and that entry is a whole NanoSpot array.
			this.m_Fiducials.Add(fid);
		}

		public ArrayList GetFiducials()
		{
			return this.m_Fiducials;
		}

		public void SetFiducials(ArrayList fids)
		{
			// The old list is disposed only if its type implements IDisposable, and its elements
			// are not passed to NanoMalloc here. The new list is then kept by reference, not
			// copied.
			ArrayList fiducials = this.m_Fiducials;
			if (fiducials != null)
			{
				IDisposable disposable = fiducials as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			this.m_Fiducials = fids;
		}

		public ArrayList GetGroups()
		{
			return this.m_Groups;
		}

		public void SetGroups(ArrayList list)
		{
			// The old group list is replaced without any cleanup of it or its elements.
			this.m_Groups = list;
		}

		public ArrayList GetReporters()
		{
			return this.m_Reporters;
		}

		public void AddReporters(ArrayList value)
		{
			if (this.m_Reporters == null)
			{
				this.m_Reporters = new ArrayList();
			}
			this.m_Reporters.AddRange(value);
		}

		public NanoReporter GetReporter(int index)
		{
			ArrayList reporters = this.m_Reporters;
			NanoReporter result;
			if (reporters != null && index < reporters.Count)
			{
				result = (NanoReporter)this.m_Reporters[index];
			}
			else
			{
				result = null;
			}
			return result;
		}

		public void AddReporter(NanoReporter value)
		{
			if (this.m_Reporters == null)
			{
				this.m_Reporters = new ArrayList();
			}
			this.m_Reporters.Add(value);
		}

		public int GetReporterCount()
		{
			ArrayList reporters = this.m_Reporters;
			int result;
			if (reporters != null)
			{
				result = reporters.Count;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		protected virtual void Dispose(bool disposing)
		{
			// When disposing is false, nothing is released.
			if (disposing)
			{
				this.DisposeContents();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public int m_BaseChannelIndex;

		public int m_InitialGroupCount;

		public int m_FinalGroupCount;

		public int m_InitialFiducialCount;

		public int m_FinalFiducialCount;

		private int m_ID;

		private int m_ClassID;

		private int m_FiducialCount;

		private bool m_Registered;

		private ArrayList m_Channels;

		private ArrayList m_Fiducials;

		private ArrayList m_Groups;

		private ArrayList m_Reporters;

		private NanoAlgorithmOptions m_AlgOptions;

		private object m_Tag;
	}
}
