/*
 * Moves fiducial calibration settings between the APF parameters and a NanoFidCalParams object.
 * GetFidCalParams reads three four-channel groups through NanoAlgorithmOptions.GetValues, plus two
 * single values from the user parameters. UpdateAPF writes the three per-channel groups back into
 * the AlgReporter section of an APF file, using the names GetValues looks up. Both methods report
 * failure through Error.
 */
using System;
using TalviTo.IO;
using TalviTo.NanoIO;
using TalviTo.NanoCore;


namespace TalviTo.NanoIO
{
    public class NanoAPFHelper
    {
        private String m_Error;
        public NanoAPFHelper()
        {
            m_Error = null;
        }

        public String Error
        {
            get { return this.m_Error; }
        }

        public NanoFidCalParams GetFidCalParams(NanoAlgorithmOptions options)
        {
            String paramNameBase;
            NanoParameter curParam;
            NanoFidCalParams fcParams = new NanoFidCalParams();

            // GetValues extends the base name from GetBaseName with each channel code name. The
            // three groups are read in turn, and the first failure returns null with the options'
            // error copied.
            paramNameBase = NanoParameter.GetBaseName(Constants.NIPParameterTags.FiducialIntensityExpectedB);
            float[] expVals = new float[4];
            if (!options.GetValues(expVals, paramNameBase))
            {
                this.m_Error = options.Error;
                return null;
            }

            float[] maxVals = new float[4];
            paramNameBase = NanoParameter.GetBaseName(Constants.NIPParameterTags.FiducialIntensityMaxB);
            if (!options.GetValues(maxVals, paramNameBase))
            {
                this.m_Error = options.Error;
                return null;
            }

            float[] minVals = new float[4];
            paramNameBase = NanoParameter.GetBaseName(Constants.NIPParameterTags.FiducialIntensityMinB);
            if (!options.GetValues(minVals, paramNameBase))
            {
                this.m_Error = options.Error;
                return null;
            }

            // Copy into the members of the fiducal params structure
            for (int c = 0; c < 4; c++)
            {
                ((NanoDoubleArray)fcParams.FidIntExp)[c] = expVals[c];
                ((NanoDoubleArray)fcParams.FidIntMax)[c] = maxVals[c];
                ((NanoDoubleArray)fcParams.FidIntMin)[c] = minVals[c];
            }

            paramNameBase = Constants.NIPParameterTags.ElectronsPerADU.ToString();
            curParam = options.GetUserParameter(paramNameBase);
            if (curParam != null)
            {
                // Single values are looked up by exact tag name with no channel suffix and
                // converted with the current culture. A missing value returns null.
                fcParams.ElecPerADU = Convert.ToSingle(curParam.Value);
            }
            else
            {
                this.m_Error = String.Format("Failed to read APF parameter {0}", paramNameBase);
                return null;
            }

            paramNameBase = Constants.NIPParameterTags.FiducialIntensityExpectedMetric.ToString();
            curParam = options.GetUserParameter(paramNameBase);
            if (curParam != null)
            {
                fcParams.FidIntExpMetric = Convert.ToInt32(curParam.Value);
            }
            else
            {
                this.m_Error = String.Format("Failed to read APF parameter {0}", paramNameBase);
                return null;
            }
            return fcParams;
        }

        /// <summary>
        /// Writes only the three per-channel groups, leaving ElecPerADU and FidIntExpMetric in the
        /// file untouched. Exceptions from opening or writing the file become Error and a false
        /// result.
        /// </summary>
        public bool UpdateAPF(string sFilePath, NanoFidCalParams fcParams)
        {
            try
            {
                if (! System.IO.File.Exists(sFilePath))
                {
                    this.m_Error = String.Format("Failed to update APF: file does not exist.");
                    return false;
                }
                if (fcParams == null)
                {
                    this.m_Error = String.Format("Failed to update APF: null input params.");
                    return false;
                }

                NanoINIAccessor iniFile = new NanoINIAccessor(sFilePath);
                String section = "AlgReporter";

                // Channel-specific fields:
                for (int c = 0; c < 4; c++)
                {
                    String channel = ((IO.Constants.ChannelCode)c).ToString();
                    String paramName;
                    String paramValue;

                    // Each name is the base name plus the channel code name, matching the names
                    // GetValues looks up when reading.
                    paramName = NanoParameter.GetBaseName(Constants.NIPParameterTags.FiducialIntensityExpectedB) + channel;
                    // Expected intensities keep two decimals and the limits keep one, so 1234.567
                    // is written as 1234.57 here and as 1234.6 below. Formatting uses the current
                    // culture.
                    paramValue = String.Format("{0:0.00}", ((NanoDoubleArray)fcParams.FidIntExp)[c]);
                    iniFile.Write(section, paramName, paramValue);

                    paramName = NanoParameter.GetBaseName(Constants.NIPParameterTags.FiducialIntensityMaxB) + channel;
                    paramValue = String.Format("{0:0.0}", ((NanoDoubleArray)fcParams.FidIntMax)[c]);
                    iniFile.Write(section, paramName, paramValue);

                    paramName = NanoParameter.GetBaseName(Constants.NIPParameterTags.FiducialIntensityMinB) + channel;
                    paramValue = String.Format("{0:0.0}", ((NanoDoubleArray)fcParams.FidIntMin)[c]);
                    iniFile.Write(section, paramName, paramValue);
                }
            }
            catch (Exception ex)
            {
                this.m_Error = String.Format("Failed to update APF: {0}", ex.Message);
                return false;
            }
            return true;
        }

    }

}
