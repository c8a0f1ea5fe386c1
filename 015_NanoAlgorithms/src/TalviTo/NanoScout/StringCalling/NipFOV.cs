/*
 * Collects the channels of one field of view, built from a list of channel images, together with
 * fiducial, group and reporter lists that other code fills in and public tuning tables set to
 * fixed defaults. Each image becomes a NipChannel whose ID is its position in the list, and the
 * field's size comes from the first image. Disposal passes the channel, fiducial and reporter
 * lists through NanoMalloc.DeleteContents, empties them, and disposes each list object if it
 * supports that.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using TalviTo.NanoCore;
using TalviTo.IO.Constants;
using TalviTo.NanoIO.Utilities;

namespace TalviTo.NanoScout.StringCalling
{
    public class NipFOV : IDisposable
    {
        public float[,] m_BleedThroughMap;
        public float[] m_ScaleMaxs;
        public float[] m_ScaleMins;
        public float[] m_SpotSigmaExpected;
        public int m_MixureModelInclusionRadius;
        public int m_MixureModelIterations;
        public int m_MixureModelVersion;
        public int m_InitialGroupCount;
        public int m_InitialFiducialCount;
        private System.Collections.Generic.List<NipChannel> m_Channels;
        private ArrayList m_Fiducials;
        private ArrayList m_Groups;
        private ArrayList m_Reporters;
        private bool m_Registered;
        private int m_ClassID;
        private int m_Height;
        private int m_ID;
        private int m_Width;

        public NipFOV(ArrayList channelImages)
        {
            // The per-channel tables below hold four entries each, matching the four channel IDs
            // NipChannel accepts.
            m_BleedThroughMap = new float[4, 4] { 
        {1.0f, 0, 0, 0}
        , { 0, 1.0f, 0.05f, 0}
        , { 0, 0.05f, 1.0f, 0.05f}
        , { 0, 0, 0.3f, 1.0f}
         };
            m_ScaleMins = new float[] { 300, 250, 250, 250 };
            m_ScaleMaxs = new float[] { 500, 400, 400, 325 };
            m_SpotSigmaExpected = new float[] { 1.3f, 1.3f, 1.35f, 1.4f };
            m_MixureModelInclusionRadius = 5;
            m_MixureModelIterations = 5;
            m_MixureModelVersion = 1;
            m_InitialGroupCount = 0;
            m_InitialFiducialCount = 0;
            m_Channels = new System.Collections.Generic.List<NipChannel>();
            m_Fiducials = new ArrayList();
            m_Groups = new ArrayList();
            m_Reporters = new ArrayList();
            m_Registered = false;
            m_ClassID = 0;
            m_Height = 0;
            m_ID = 0;
            m_Width = 0;

            // channelImages must hold NanoImage objects. A fifth image throws from NipChannel
            // after the earlier channels are already in m_Channels. An empty list leaves the size
            // at 0 by 0.
            for (int i = 0; i < channelImages.Count; ++i)
            {
                NanoImage nanoImg = (NanoImage)channelImages[i];
                NipChannel channel = new NipChannel(nanoImg, i);
                m_Channels.Add(channel);
                // Only the first image sets the size; later images are not checked against it.
                if (i == 0)
                {
                    m_Height = nanoImg.Height;
                    m_Width = nanoImg.Width;
                }
            }
        }

        public System.Collections.Generic.List<NipChannel> Channels
        {
            get { return m_Channels; }
        }

        public int ClassID
        {
            get { return m_ClassID; }
            set { m_ClassID = value; }
        }

        /// <summary>
        /// Replacing this list means disposal releases whichever list is set at that time; a null
        /// list is skipped by disposal.
        /// </summary>
        public ArrayList Fiducials
        {
            get { return m_Fiducials; }
            set { m_Fiducials = value; }
        }

        public ArrayList Groups
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }

        public int Height
        {
            get { return m_Height; }
        }

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        /// <summary>
        /// Width times Height of the first channel in int arithmetic: 1024 by 1024 gives 1,048,576,
        /// and it is 0 when no images were given.
        /// </summary>
        public int PixelsPerChannel
        {
            get { return m_Width * m_Height; }
        }

        /// <summary>
        /// Starts false and changes only through this setter.
        /// </summary>
        public bool Registered
        {
            get { return m_Registered; }
            set { m_Registered = value; }
        }

        public ArrayList Reporters
        {
            get { return m_Reporters; }
            set { m_Reporters = value; }
        }

        public int Width
        {
            get { return m_Width; }
        }

        #region Disposal
        /// <summary>
        /// The null checks cover callers having set Fiducials or Reporters to null. Clearing after
        /// DeleteContents leaves each list empty, so its count reads zero after disposal.
        /// </summary>
        private void ReleaseResources()
        {
            m_ScaleMaxs = null;
            m_ScaleMins = null;
            IDisposable channelsDisposable = null, fiducialsDisposable = null, reportersDisposable = null;
            System.Collections.Generic.List<NipChannel> channels = m_Channels;
            if (channels != null)
            {
                NanoMalloc.DeleteContents(channels);
                m_Channels.Clear();
                channels = m_Channels;
                if ((channelsDisposable = channels as IDisposable) != null)
                {
                    channelsDisposable.Dispose();
                }
            }
            ArrayList fiducials = m_Fiducials;
            if (fiducials != null)
            {
                NanoMalloc.DeleteContents(fiducials);
                m_Fiducials.Clear();
                fiducials = m_Fiducials;
                if ((fiducialsDisposable = fiducials as IDisposable) != null)
                {
                    fiducialsDisposable.Dispose();
                }
            }
            ArrayList reporters = m_Reporters;
            if (reporters != null)
            {
                NanoMalloc.DeleteContents(reporters);
                m_Reporters.Clear();
                reporters = m_Reporters;
                if ((reportersDisposable = reporters as IDisposable) != null)
                {
                    reportersDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// As in NipChannel, cleanup runs only when disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
