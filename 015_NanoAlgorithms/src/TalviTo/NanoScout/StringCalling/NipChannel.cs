/*
 * Holds one colour channel of an image set: the source image, binary and top-hat images that
 * callers set, the list of spots found in it, and public background and count statistics that
 * other code fills in. The channel ID given at construction fixes its ChannelCode, and the size is
 * read from the source image. Disposal disposes the derived images and releases the spot list, but
 * leaves the source image to its owner.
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
    public class NipChannel : IDisposable
    {
        public NanoFocusAction m_FocusAction;
        public float[] m_TransformVector;
        public float m_BackgroundIntensityAvg;
        public float m_BackgroundIntensityStd;
        public float m_BackgroundLaplacianStd;
        public float m_BackgroundLaplacianThreshold;
        public float m_BackgroundMean;
        public int m_BackgroundArea;
        public int m_LabelCount1;
        public int m_BackgroundMode;
        public int m_BackgroundModeCount;
        public int m_InitialDotCount;
        public int m_SpotCountFinal;
        public int m_SaturationCount;
        private ChannelCode m_Code;
        private int m_ClassID;
        private int m_ID;
        private int m_Height;
        private int m_Width;
        private NanoImage m_ImageOriginal;
        private NanoImage m_ImageBinary;
        private NanoImage m_ImageTopHat;
        private ArrayList m_Spots;

        public NipChannel(NanoImage original, int ID)
        {
            m_FocusAction = NanoFocusAction.Missing;
            // Read as two rows of three affine coefficients, these six values form the identity,
            // so an untouched channel maps coordinates onto themselves.
            m_TransformVector = new float[] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f };
            m_BackgroundArea = 0;
            m_BackgroundIntensityAvg = 0.0f;
            m_BackgroundIntensityStd = 0.0f;
            m_BackgroundLaplacianStd = 0.0f;
            m_BackgroundLaplacianThreshold = 0.0f;
            m_BackgroundMean = 0.0f;
            m_BackgroundMode = 0;
            m_BackgroundModeCount = 0;
            m_InitialDotCount = 0;
            m_SpotCountFinal = 0;
            m_SaturationCount = 0;
            m_LabelCount1 = 0;
            m_ImageBinary = null;
            m_ImageTopHat = null;
            m_Spots = new ArrayList();

            // IDs 0 to 3 map to R, G, B and Y; any other ID throws before the image is stored, so
            // no channel is ever built with an unknown code.
            switch (ID)
            {
                case 0:
                    m_Code = ChannelCode.R;
                    break;
                case 1:
                    m_Code = ChannelCode.G;
                    break;
                case 2:
                    m_Code = ChannelCode.B;
                    break;
                case 3:
                    m_Code = ChannelCode.Y;
                    break;
                default:
                    throw new Exception("Invalid Channel ID");
            }

            m_ClassID = 0;
            m_ID = ID;
            m_Height = 0;
            m_Width = 0;
            m_ImageOriginal = original;

            // original must not be null, since its Height and Width are read here.
            m_Height = original.Height;
            m_Width = original.Width;
        }

        public int ClassID
        {
            get { return m_ClassID; }
            set { m_ClassID = value; }
        }
        public ChannelCode Code
        {
            get { return m_Code; }
        }
        public int Height
        {
            get { return m_Height; }
        }
        public NanoImage ImageBinary
        {
            get { return m_ImageBinary; }
            set { m_ImageBinary = value; }
        }
        public NanoImage ImageOriginal
        {
            get { return m_ImageOriginal; }
        }
        public NanoImage ImageTopHat
        {
            get { return m_ImageTopHat; }
            set { m_ImageTopHat = value; }
        }
        public int ID
        {
            get { return m_ID; }
        }
        /// <summary>
        /// Casts the stored entry, so anything other than a NipSpot added through Spots fails here
        /// with an InvalidCastException; an index outside the list throws from ArrayList.
        /// </summary>
        public NipSpot this[int i]
        {
            get { return (NipSpot)m_Spots[i]; }
        }
        /// <summary>
        /// Returns the live list, not a copy; whatever is added here is what the indexer and
        /// disposal later see.
        /// </summary>
        public ArrayList Spots
        {
            get { return m_Spots; }
        }
        public int Width
        {
            get { return m_Width; }
        }
        /// <summary>
        /// Uses the same ID-to-code mapping and exception as the constructor.
        /// </summary>
        private ChannelCode GetCode(int ID)
        {
            switch (ID)
            {
                case 0:
                    return ChannelCode.R;
                case 1:
                    return ChannelCode.G;
                case 2:
                    return ChannelCode.B;
                case 3:
                    return ChannelCode.Y;
                default:
                    throw new Exception("Invalid Channel ID");
            }
        }

        #region Disposal
        /// <summary>
        /// Only the binary and top-hat images are disposed; the original image stays with whoever
        /// passed it in. The spot list goes to NanoMalloc.DeleteContents, and the list object is
        /// disposed only if it implements IDisposable.
        /// </summary>
        private void ReleaseResources()
        {
            m_TransformVector = null;
            IDisposable binary = null, topHat = null, spotsDisposable = null;
            if ((binary = m_ImageBinary) != null)
            {
                binary.Dispose();
            }
            if ((topHat = m_ImageTopHat) != null)
            {
                topHat.Dispose();
            }
            ArrayList spots = m_Spots;
            if (spots != null)
            {
                NanoMalloc.DeleteContents(spots);
                spots = m_Spots;
                if ((spotsDisposable = spots as IDisposable) != null)
                {
                    spotsDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Work happens only when disposing is true; the class declares no finalizer, so the false
        /// path does nothing.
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
