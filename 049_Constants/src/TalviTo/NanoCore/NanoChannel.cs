using System;
using System.Collections;
using IOConstants = TalviTo.IO.Constants;
using TalviTo.NanoIO.Utilities;


namespace TalviTo.NanoCore
{
	public class NanoChannel : ICloneable, IDisposable
	{
		#region Data Member Declarations

		public int m_ChannelIndex;
		public NanoImage m_ImageOriginal;
		public NanoImage m_ImageTopHat;
		public NanoImage m_ImageBinary;
		public float m_BackgroundMean; // AKA mean_val
		public float m_BackgroundLaplacianStd; // AKA method_0_std
		public float m_BackgroundLaplacianThreshold; // AKA method_0_thres
		public int m_BackgroundArea;
		public int m_BackgroundMode;
		public int m_BackgroundModeCount;
		public int m_SaturationCount;
		public int m_InitialDotCount;

        private int m_ID;
		private int m_ClassID;
        private IOConstants.ChannelCode m_ChannelID;
        private ArrayList m_Spots; // AKA vector<NanoSpot *> m_Spots
		private float [] m_TransformVector; 
		private object m_Tag;
		
		#endregion

		#region Constructors/Destructors 
		
		public NanoChannel(NanoChannel nanochannel)
		{
            m_ID = nanochannel.m_ID;
            m_ClassID = nanochannel.m_ClassID;
            m_ChannelID = nanochannel.m_ChannelID;
            m_ChannelIndex = nanochannel.m_ChannelIndex;
            m_BackgroundMean = nanochannel.m_BackgroundMean;
            m_BackgroundLaplacianStd = nanochannel.m_BackgroundLaplacianStd;
            m_BackgroundLaplacianThreshold = nanochannel.m_BackgroundLaplacianThreshold;
            m_BackgroundArea = nanochannel.m_BackgroundArea;
            m_BackgroundMode = nanochannel.m_BackgroundMode;
            m_BackgroundModeCount = nanochannel.m_BackgroundModeCount;
            m_SaturationCount = nanochannel.m_SaturationCount;
            m_InitialDotCount = nanochannel.m_InitialDotCount;
            m_TransformVector = nanochannel.m_TransformVector;
            m_ImageOriginal = nanochannel.m_ImageOriginal?.CopyImage();
            m_ImageTopHat = nanochannel.m_ImageTopHat?.CopyImage();
            m_ImageBinary = nanochannel.m_ImageBinary?.CopyImage();
            m_Tag = nanochannel.m_Tag;
			// Clone the array list
			m_Spots = new ArrayList();
			ArrayList spots = nanochannel.m_Spots;
			if (spots!=null)
				m_Spots.AddRange(spots);
            return;
		}
		
		/// <summary>
		///		The default c'tor
		/// </summary>
		public NanoChannel()
		{
            m_ID = 0;
            m_ClassID = 0;
            m_ChannelID = IOConstants.ChannelCode.B;
            m_ChannelIndex = 0;
            m_ImageOriginal = null;
            m_ImageTopHat = null;
            m_ImageBinary = null;
            m_Spots = new ArrayList();
            m_Tag = null;
            m_BackgroundMean = 0.0f;
            m_BackgroundLaplacianStd = 0.0f;
            m_BackgroundLaplacianThreshold = 0.0f;
            m_BackgroundArea = 0;
            m_BackgroundMode = 0;
            m_BackgroundModeCount = 0;
            m_SaturationCount = 0;
            m_InitialDotCount = 0;
            m_TransformVector = null;
		}
		#endregion

		#region Methods

        public virtual object C()
        {
            return Clone();
        }

        object ICloneable.Clone()
        {
            return C();
        }

        public virtual NanoChannel Clone()
        {
            return new NanoChannel(this);
        }

        private void SafeRelease()
        {
            // Clean up NanoSpots
            if (m_Spots != null)
            {
                NanoMalloc.DeleteContents(m_Spots);
                m_Spots.Clear();
                if (m_Spots is IDisposable)
                {
                    ((IDisposable)m_Spots).Dispose();
                }
            }

            // Clean up NanoImages, these can cause memory leaks if not dealt with.
            if (m_ImageOriginal != null)
                m_ImageOriginal.Dispose();

            if (m_ImageTopHat != null)
                m_ImageTopHat.Dispose();

            if (m_ImageBinary != null)
                m_ImageBinary.Dispose();

        }

		public int GetClassID()
        {
            return m_ClassID;
        }
		
        public void SetClassID(int value)
        { 
			m_ClassID=value; 
        }
		
        public int GetID()
        {
            return m_ID;
        }
		
        public void SetID(int value)
        { 
			m_ID=value; 
        }
		
        public object GetTag()
        {
            return m_Tag;
        }
		
        public void SetTag(object value)
        { 
			m_Tag=value; 
        }
		
        public IOConstants.ChannelCode GetChannelID()
        {
            return m_ChannelID;
        }
		
        public void SetChannelID(int value)
        { 
            switch(value)
            {
                case 0: m_ChannelID = IOConstants.ChannelCode.B; break;
                case 1: m_ChannelID = IOConstants.ChannelCode.G; break;
                case 2: m_ChannelID = IOConstants.ChannelCode.Y; break;
                case 3: m_ChannelID = IOConstants.ChannelCode.R; break;
            }
        }

        public void SetChannelID(IOConstants.ChannelCode value)
        {
            m_ChannelID = value;
        }
		
        public ArrayList GetSpots()
        {
            return m_Spots;
        }

        public void AddSpots(ArrayList value)
        {
            if (m_Spots == null)
            {
                m_Spots = new ArrayList();
            }
            m_Spots.AddRange(value);
        }

        public NanoSpot GetSpot(int index)
        {
            if (m_Spots != null)
            {
                if (index < m_Spots.Count)
                {
                    return (NanoSpot)m_Spots[index];
                }
            }
            return null;
        }
		
        public void AddSpot(NanoSpot value)
        { 
			if (m_Spots == null)
				m_Spots = new ArrayList();
			m_Spots.Add(value); 
        }

        public int GetSpotCount()
        {
            if (m_Spots != null)
                return m_Spots.Count;
            return 0;
        }

        	
		public NanoImage GetImageOriginal()
		{
			return m_ImageOriginal;
		}
		public void SetImageOriginal(NanoImage image)
		{
			m_ImageOriginal = image;
		}
		
		public NanoImage GetImageBinary()
		{
			return m_ImageBinary;
		}
		public void SetImageBinary(NanoImage image)
		{
			m_ImageBinary = image;
		}
		
		public NanoImage GetImageTopHat()
		{
			return m_ImageTopHat;
		}
		public void SetImageTopHat(NanoImage image)
		{
			m_ImageTopHat = image;
		}

		public float[] GetTransformVector()
		{
			return m_TransformVector;
		}
		public void SetTransformVector(float[] vector)
		{
			m_TransformVector = vector; // NOTE ref copy, not deep copy.
		}
		
		#endregion

        #region IDispoable
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                // Dispose managed resources.

                SafeRelease();
            }
        }
        #endregion
    }
}
