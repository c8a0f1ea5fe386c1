/*
 * Holds a group of configuration values as one mutable object: the constructor gives every field a
 * default, and each public property reads or replaces exactly one field. Nothing here computes or
 * validates, so any value a caller assigns reaches the code that reads these settings unchanged,
 * including zero, negative or null. The two bool properties carry marshaling attributes so that
 * they cross to unmanaged code as single bytes.
 */
using System;
using System.Runtime.InteropServices;
using TalviTo.IO.ConfigSC;

namespace TalviTo.NanoScout.NanoAlgorithms
{
    /// <summary>
    /// Instances are reference objects with setters, so every holder of the same instance sees a
    /// change made through any property.
    /// </summary>
    public class NanoEdgeSettings
    {
        private Boolean m_LogProgress;
        private int m_AlgVersion;
        private NanoEdgeCaptureLayout m_CaptureLayout;
        private float m_FovHeight;
        private float m_FovWidth;
        private float m_LaneHeight;
        private float m_LaneWidth;
        private float m_GlueSlitToLaneCenterNS;
        private float m_GlueSlitToLaneCenterEW;
        private bool m_GlueSlitSubSegmentImages;
        private int m_GlueSlitSubSegmentCount;
        private float m_LaneHeightPctDevCutoff;
        private float m_LaneWidthPctDevCutoff;
        private float m_ExpFeatureStdDevEW;
        private float m_ExpFeatureStdDevNS;
        private NanoEdgeDirection m_EdgeDirection;
        /// <summary>
        /// Starts as null and stays null until a caller assigns one, so readers must handle the
        /// null case.
        /// </summary>
        private NanoEdgeAlignment m_KnownAlignment;
        private String m_LogID;
        private String m_LogPath;

        /// <summary>
        /// Sets all nineteen fields, so a new instance never exposes an unset string or reference
        /// apart from the alignment, which is deliberately null.
        /// </summary>
        public NanoEdgeSettings()
        {
            m_FovHeight = 110f;
            // With the height default of 110, the default field of view is wider than it is tall,
            // 144 against 110.
            m_FovWidth = 144f;
            m_LaneHeight = 12350f;
            m_LaneWidth = 3100f;
            m_GlueSlitToLaneCenterNS = 5000f;
            m_GlueSlitToLaneCenterEW = 1350f;
            m_GlueSlitSubSegmentImages = true;
            // This count is stored independently of the sub-segment flag above; turning the flag
            // off leaves the count at its last value.
            m_GlueSlitSubSegmentCount = 10;
            // Both cutoffs default to the same 0.2, so height and width deviations are held to one
            // limit unless either is changed.
            m_LaneHeightPctDevCutoff = 0.2f;
            m_LaneWidthPctDevCutoff = 0.2f;
            m_ExpFeatureStdDevEW = 60;
            m_ExpFeatureStdDevNS = 90;
            m_AlgVersion = 2;
            // Layout and direction defaults are fixed enum members rather than values read from
            // configuration.
            m_CaptureLayout = NanoEdgeCaptureLayout.UseConstant;
            m_EdgeDirection = NanoEdgeDirection.EW;
            m_KnownAlignment = null;
            m_LogID = "";
            m_LogPath = "C:\\Temp";
            m_LogProgress = false;
        }
        #region Properties
        public int AlgVersion
        {
            get { return m_AlgVersion; }
            set { m_AlgVersion = value; }
        }

        public NanoEdgeCaptureLayout CaptureLayout
        {
            get { return m_CaptureLayout; }
            set { m_CaptureLayout = value; }
        }

        public float GlueSlitToLaneCenterNS
        {
            get { return m_GlueSlitToLaneCenterNS; }
            set { m_GlueSlitToLaneCenterNS = value; }
        }

        public float GlueSlitToLaneCenterEW
        {
            get { return m_GlueSlitToLaneCenterEW; }
            set { m_GlueSlitToLaneCenterEW = value; }
        }

        public bool GlueSlitSubSegmentImages
        {
            // Marshals the getter's result as a one-byte value rather than the four-byte Win32
            // BOOL that a bool uses by default.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_GlueSlitSubSegmentImages; }
            // Applies the same one-byte marshaling to the value passed into the setter.
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_GlueSlitSubSegmentImages = value; }
        }

        public int GlueSlitSubSegmentCount
        {
            get { return m_GlueSlitSubSegmentCount; }
            set { m_GlueSlitSubSegmentCount = value; }
        }

        public NanoEdgeDirection EdgeDirection
        {
            get { return m_EdgeDirection; }
            set { m_EdgeDirection = value; }
        }

        public float ExpFeatureStdDevEW
        {
            get { return m_ExpFeatureStdDevEW; }
            set { m_ExpFeatureStdDevEW = value; }
        }

        public float ExpFeatureStdDevNS
        {
            get { return m_ExpFeatureStdDevNS; }
            set { m_ExpFeatureStdDevNS = value; }
        }

        public float FovHeight
        {
            get { return m_FovHeight; }
            set { m_FovHeight = value; }
        }

        public float FovWidth
        {
            get { return m_FovWidth; }
            set { m_FovWidth = value; }
        }

        /// <summary>
        /// The setter accepts null, which restores the constructor's default state.
        /// </summary>
        public NanoEdgeAlignment KnownAlignment
        {
            get { return m_KnownAlignment; }
            set { m_KnownAlignment = value; }
        }

        public float LaneHeight
        {
            get { return m_LaneHeight; }
            set { m_LaneHeight = value; }
        }

        public float LaneHeightPctDevCutoff
        {
            get { return m_LaneHeightPctDevCutoff; }
            set { m_LaneHeightPctDevCutoff = value; }
        }

        public float LaneWidth
        {
            get { return m_LaneWidth; }
            set { m_LaneWidth = value; }
        }

        public float LaneWidthPctDevCutoff
        {
            get { return m_LaneWidthPctDevCutoff; }
            set { m_LaneWidthPctDevCutoff = value; }
        }

        public String LogID
        {
            get { return m_LogID; }
            set { m_LogID = value; }
        }

        public String LogPath
        {
            get { return m_LogPath; }
            set { m_LogPath = value; }
        }

        public bool LogProgress
        {
            // As with the sub-segment flag, this bool is marshaled as one byte in both directions.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_LogProgress; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_LogProgress = value; }
        }
        #endregion
    }
}
