namespace TalviTo.NanoScout.NanoAlgorithms
{
    ///
    /// Auto focus method enum for Native/Managed interop
    ///
    public enum NanoAutoFocusMethod
    {
        /// <summary>
        /// Values are fixed explicitly so both sides of the native/managed boundary read them the
        /// same way. Do not renumber.
        /// </summary>
        None        = 0x00,
        RoughFocus  = 0x01,
        FineFocus   = 0x02,
        BullsEyeFocus = 0x03,
        ApiFocus    = 0x04, 
    }

    //-------------------------------------------------------------------------
    /// 
    /// @brief DFT Magnitude size
    ///
    //-------------------------------------------------------------------------
    public enum NanoDFTSize { _64 = 64,  _128 = 128,  _256 = 256,  _512 = 512, kSize512 = _512, Fft_256x256 = _256, Fft_512x512 = _512, Size256 = _256 /* the service tool's (026) names */ };

    ///
    /// Edge Direction enum for Native/Managed interop
    ///
    public enum NanoEdgeDirection
    {
        NS = 0x00,
        EW = 0x01,
    }

    //-------------------------------------------------------------------------
    /// @brief Description of a given ROI's position relative to another ROI
    /// The current focal plane is considered the relative point
    //-------------------------------------------------------------------------
    public enum NanoFocalDirection { Above, Below, Coincident };

    ///
    /// Focal regions of interest layout enum for Native/Managed interop
    ///
    public enum NanoROIFocusLayout
    {
        /// <summary>
        /// Quad below has this same value, so a switch or comparison cannot tell the two names
        /// apart.
        /// </summary>
        SingleFullField = 0x00,
        FarCornerQuadrantSquares = 0x01,
        NO_OVERLAP = 0x02,
        Quad = FarCornerQuadrantSquares // the service tool's (026) name
    }

    //-------------------------------------------------------------------------
    /// @brief Uses algorithm for detection of focal extremes of image quality
    //-------------------------------------------------------------------------
    public enum NanoRoughFocusMethod { AbsoluteMax, RelativeMax, RmsStdDev, AvgKurtosis };

    ///
    /// ZScore method enum for Native/Managed interop
    ///
    public enum NanoZScoreMethod
    {
        /// <summary>
        /// The aliases below share values with these members, so ToString of a shared value may
        /// return either name. Compare values, not names.
        /// </summary>
        SquareDifference            = 0x00,
        AverageIntensity            = 0x01,
        SquareDiffNormViaAvgIntensity = 0x02,
        DFTCylLogMagWc              = 0x03,
        AverageAccelerationMask1    = 0x04,
        Fast = 0x05,
        DFT = DFTCylLogMagWc,
        Differential = AverageAccelerationMask1, OverallMean = AverageIntensity, DistributionAndSpots = AverageAccelerationMask1 // the service tool's (026) names: its quadrant scorers read the ROI scores that only AverageAccelerationMask1 gives
    }
}
