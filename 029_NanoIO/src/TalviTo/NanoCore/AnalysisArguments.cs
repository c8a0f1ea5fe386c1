/*
 * Carries the algorithm options read from an APF file and the per-field-of-view inputs handed to
 * an analysis. NanoAlgorithmOptions holds typed settings behind getter/setter pairs, a list of
 * active channel numbers, a list of NanoParameter user parameters looked up by name, and three
 * configuration keys filled section by section. GetValues pulls a four-channel parameter group out
 * of the user parameters by appending each channel code's name to a base name. NanoAnalysisArgs
 * bundles a lane, metrics to be filled in, one options object, channel images and output settings
 * for a single run.
 */
using System;
using System.Collections;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using TalviTo.IO;

namespace TalviTo.NanoCore
{
    public class NanoAlgorithmOptions : System.ICloneable
    {
        /// <summary>
        /// Only GetValues sets this, and only on failure. The copy constructor never assigns it, so
        /// a copy starts with a null Error rather than the source's last message.
        /// </summary>
        private String m_Error;

        public NanoAlgorithmOptions()
        {
            m_Error = null; 
            m_SoftwareName = "";
            m_SoftwareVersion = "";
            m_SoftwarePath = "";
            m_FiducalsPresent = 0;
            m_MaxSegPerCh = 0; 
            m_UsePredefinedChannelTransforms = 0;
            m_PredefinedChannelTransforms = null;
            m_FilterBleedThrough = 0; 
            m_MaxStringSize = 0; 
            m_SearchDistHorz = 0;
            m_SearchDistVert = 0;
            // The spot-to-spot limits are the only numeric settings that start non-zero (3 and 6).
            // Every int setting starts at 0, and both matrices stay null until something sets
            // them.
            m_SpotToSpotMin = 3.0f;
            m_SpotToSpotMax = 6.0f;
            m_BleedThroughMap = null;
            m_ActiveChannels = new ArrayList(); 
            m_UserParameters = new ArrayList(); 
            m_AlgOutputs = new ArrayList(); 
            m_ICCC = new TalviTo.IO.ConfigIP.ICCCKey();
            m_Registration = new TalviTo.IO.ConfigIP.RegistrationKey();
            m_SpotDensityLimit = new TalviTo.IO.ConfigIP.SpotDensityLimitKey();
        }

        /// <summary>
        /// Value fields and both float matrices are copied by reference, so the copy shares the
        /// same matrix arrays with the source. The three lists are new ArrayList instances holding
        /// the same element references. Each configuration key is rebuilt through its own copy
        /// constructor.
        /// </summary>
        public NanoAlgorithmOptions(NanoAlgorithmOptions options)
        {
            m_SoftwareName = options.m_SoftwareName;
            m_SoftwareVersion = options.m_SoftwareVersion;
            m_SoftwarePath = options.m_SoftwarePath;
            m_FiducalsPresent = options.m_FiducalsPresent; 
            m_MaxSegPerCh = options.m_MaxSegPerCh; 
            m_UsePredefinedChannelTransforms = options.m_UsePredefinedChannelTransforms; 
            m_PredefinedChannelTransforms = options.m_PredefinedChannelTransforms; 
            m_FilterBleedThrough = options.m_FilterBleedThrough; 
            m_MaxStringSize = options.m_MaxStringSize; 
            m_SearchDistHorz = options.m_SearchDistHorz; 
            m_SearchDistVert = options.m_SearchDistVert;
            m_SpotToSpotMax = options.m_SpotToSpotMax;
            m_SpotToSpotMin = options.m_SpotToSpotMin;
            m_BleedThroughMap = options.m_BleedThroughMap;
            m_ActiveChannels = new ArrayList(options.m_ActiveChannels); 
            m_UserParameters = new ArrayList(options.m_UserParameters); 
            m_AlgOutputs = new ArrayList(options.m_AlgOutputs); 
            m_ICCC = new TalviTo.IO.ConfigIP.ICCCKey(options.m_ICCC);
            m_Registration = new TalviTo.IO.ConfigIP.RegistrationKey(options.m_Registration);
            m_SpotDensityLimit = new TalviTo.IO.ConfigIP.SpotDensityLimitKey(options.m_SpotDensityLimit);
        }

        public object Clone()
        {
            // .NET hides object.MemberWiseClone; just called new copy contructor
            return new NanoAlgorithmOptions(this);
        }

        /// <summary>
        /// These keys are read-only properties, so callers such as the APF reader's ParseSection
        /// fill their fields in place instead of replacing the key objects.
        /// </summary>
        public IO.ConfigIP.ICCCKey ICCC
        {
            get { return m_ICCC; }
        }
        public IO.ConfigIP.RegistrationKey Registration
        {
            get { return m_Registration; }
        }
        public IO.ConfigIP.SpotDensityLimitKey SpotDensityLimit
        {
            get { return m_SpotDensityLimit; }
        }
        //
        // Parameters stored from [AlgReporter] section of SSV/APF files
        // 
        public ArrayList GetAlgorithmOutputs()
        {
            return this.m_AlgOutputs;
        }
        /// <summary>
        /// Stores the given list itself, not a copy (unlike the UserParameters setter), so later
        /// changes the caller makes to that list show up here.
        /// </summary>
        public void SetAlgorithmOutputs(ArrayList value)
        {
            this.m_AlgOutputs = value;
        }
        public string GetSoftwareName()
        {
            return this.m_SoftwareName;
        }
        public void SetSoftwareName(string value)
        {
            this.m_SoftwareName = value;
        }
        public string GetSoftwareVersion()
        {
            return this.m_SoftwareVersion;
        }
        public void SetSoftwareVersion(string value)
        {
            this.m_SoftwareVersion = value;
        }
        public string GetSoftwarePath()
        {
            return this.m_SoftwarePath;
        }
        public void SetSoftwarePath(string value)
        {
            this.m_SoftwarePath = value;
        }

        public int GetFiducalsPresent()
        {
            return this.m_FiducalsPresent;
        }
        public void SetFiducalsPresent(int value)
        {
            this.m_FiducalsPresent = value;
        }
        public int GetMaxSegPerCh()
        {
            return this.m_MaxSegPerCh;
        }
        public void SetMaxSegPerCh(int value)
        {
            this.m_MaxSegPerCh = value;
        }
        public int GetUsePredefinedChannelTransforms()
        {
            return this.m_UsePredefinedChannelTransforms;
        }
        public void SetUsePredefinedChannelTransforms(int value)
        {
            this.m_UsePredefinedChannelTransforms = value;
        }
        /// <summary>
        /// Returns the stored array itself. The APF reader fills it as a 4-by-6 matrix: rows are
        /// channels in B, G, Y, R order and columns are entry positions 1 to 6.
        /// </summary>
        public float[,] GetPredefinedChannelTransforms()
        {
            return this.m_PredefinedChannelTransforms;
        }
        public void SetPredefinedChannelTransforms(float[,] value)
        {
            this.m_PredefinedChannelTransforms = value;
        }
        public int GetFilterBleedThrough()
        {
            return this.m_FilterBleedThrough;
        }
        public void SetFilterBleedThrough(int value)
        {
            this.m_FilterBleedThrough = value;
        }
        /// <summary>
        /// Returns the stored array. When set by the APF reader, it is 4-by-4 with the base channel
        /// as the row and the bleed channel as the column, both in B, G, Y, R order, and its
        /// diagonal is always 0.
        /// </summary>
        public float[,] GetBleedThroughMap()
        {
            return this.m_BleedThroughMap;
        }
        public void SetBleedThroughMap(float[,] value)
        {
            this.m_BleedThroughMap = value;
        }
        public int GetMaxStringSize()
        {
            return this.m_MaxStringSize;
        }
        public void SetMaxStringSize(int value)
        {
            this.m_MaxStringSize = value;
        }
        public int GetSearchDistHorz()
        {
            return this.m_SearchDistHorz;
        }
        public void SetSearchDistHorz(int value)
        {
            this.m_SearchDistHorz = value;
        }
        public int GetSearchDistVert()
        {
            return this.m_SearchDistVert;
        }
        public void SetSearchDistVert(int value)
        {
            this.m_SearchDistVert = value;
        }

        public float GetSpotToSpotMin()
        {
            return this.m_SpotToSpotMin;
        }
        public void SetSpotToSpotMin(float value)
        {
            m_SpotToSpotMin = value;
        }

        public float GetSpotToSpotMax()
        {
            return this.m_SpotToSpotMax;
        }
        public void SetSpotToSpotMax(float value)
        {
            m_SpotToSpotMax = value;
        }

        private String m_SoftwareName;
        private String m_SoftwareVersion;
        private String m_SoftwarePath;
        private int m_FiducalsPresent; 
        private int m_MaxSegPerCh; 
        private int m_UsePredefinedChannelTransforms;
        private float[,] m_PredefinedChannelTransforms;
        private int m_FilterBleedThrough; 
        private int m_MaxStringSize; 
        private int m_SearchDistHorz;
        private int m_SearchDistVert;
        private float m_SpotToSpotMin;
        private float m_SpotToSpotMax;
        private float[,] m_BleedThroughMap;
 
        private ArrayList m_ActiveChannels;
        private ArrayList m_UserParameters; // specifically from the [AlgReporter]
        private ArrayList m_AlgOutputs;

        TalviTo.IO.ConfigIP.ICCCKey m_ICCC;
        TalviTo.IO.ConfigIP.RegistrationKey m_Registration;
        TalviTo.IO.ConfigIP.SpotDensityLimitKey m_SpotDensityLimit;


        public int GetChannelCount()
        {
            return m_ActiveChannels.Count;
        }

        /// <summary>
        /// Returns -1 for an index at or beyond the count instead of reading the list. Stored
        /// values were added as ints, so the cast unboxes them.
        /// </summary>
        public int GetActiveChannel(int index)
        {
            if (index < m_ActiveChannels.Count)
            {
                return (int)m_ActiveChannels[index];
            }
            return -1;
        }

        /// <summary>
        /// Appends to the end, so channel order follows call order. A channel added twice is kept
        /// twice.
        /// </summary>
        public void AddActiveChannel(int value)
        {
            if (m_ActiveChannels == null)
            {
                m_ActiveChannels = new ArrayList();
            }
            m_ActiveChannels.Add(value);
        }

        /// <summary>
        /// Appends the result of the entry's Clone rather than the caller's object. It does not
        /// check for an existing parameter with the same name.
        /// </summary>
        public void AddUserParameter(NanoParameter entry)
        {
            m_UserParameters.Add(entry.Clone());
        }

        /// <summary>
        /// Setting and getting both delegate the name search to NanoParameter's static helpers, run
        /// over this same list.
        /// </summary>
        public void SetUserParameter(String name, String value)
        {
            NanoParameter.SetParameter(name, value, m_UserParameters);
        }

        public NanoParameter GetUserParameter(String name)
        {
            return NanoParameter.GetParameter(name, m_UserParameters);
        }

        public ArrayList UserParameters
        {
            // The setter keeps a shallow copy (ArrayList.Clone copies element references), and a
            // null value makes it throw. The getter hands back the live list, so edits made
            // through it change these options.
            set { m_UserParameters = (ArrayList)value.Clone(); }
            get { return m_UserParameters; }
        }


        public String Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Fills a four-element array with the per-channel values of a parameter
        /// </summary>
        /// <param name="channelValues"></param>
        /// <param name="paramNameBase"></param>
        /// <returns></returns>
        public bool GetValues(float[] channelValues, String paramNameBase)
        {
            try
            {
                // Only an array of exactly four elements is accepted. Null or any other length
                // returns false without setting Error.
                if (channelValues != null && channelValues.Length == 4)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        // The name looked up for each c from 0 to 3 is the base name followed by
                        // that ChannelCode member's name, so the four lookups follow the enum's
                        // order.
                        NanoParameter curParam = NanoParameter.GetParameter(
                            paramNameBase + ((IO.Constants.ChannelCode)c).ToString(),
                            this.m_UserParameters);
                        if (curParam != null)
                        {
                            // Convert.ToSingle throws on a value it cannot convert, and the catch
                            // below turns that into an Error message and a false result.
                            channelValues[c] = System.Convert.ToSingle(curParam.Value);
                        }
                        else
                        {
                            // Stops at the first missing channel, and elements for earlier
                            // channels have already been written. The message names only the base,
                            // not the missing channel.
                            this.m_Error = String.Format("Failed to find APF parameter {0}", paramNameBase);
                            return false;
                        }
                    } // for each channel
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                this.m_Error = String.Format("Failed to read APF parameter {0}: {1}", paramNameBase, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as above method, for an array of doubles
        /// </summary>
        public bool GetValues(double[] channelValues, String paramNameBase)
        {
            try
            {
                if (channelValues != null && channelValues.Length == 4)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        NanoParameter curParam = NanoParameter.GetParameter(
                            paramNameBase + ((IO.Constants.ChannelCode)c).ToString(),
                            this.m_UserParameters);
                        if (curParam != null)
                        {
                            channelValues[c] = System.Convert.ToDouble(curParam.Value);
                        }
                        else
                        {
                            this.m_Error = String.Format("Failed to find APF parameter {0}", paramNameBase);
                            return false;
                        }
                    } // for each channel
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                this.m_Error = String.Format("Failed to read APF parameter {0}: {1}", paramNameBase, ex.Message);
                return false;
            }
            return true;
        }

        
    }

    public class NanoAnalysisArgs
    {
        /// <summary>
        /// Lane starts null. Metrics, options and the channel-image list start as new empty
        /// objects, and results writing is off.
        /// </summary>
        public NanoAnalysisArgs()
        {
            m_Lane = null;
            m_FovMetrics = new NanoFovMetrix();
            m_Parameters = new NanoAlgorithmOptions();
            m_ChannelImages = new ArrayList();
            m_ImageName = "";
            m_FovID = 0;
            m_ResultsPath = "";
            m_WriteResults = false;
        }

        /// <summary>
        /// Copies every reference as is, so the new args share the lane, metrics, options and image
        /// list with the source, and a change made through one is seen through the other.
        /// </summary>
        public NanoAnalysisArgs(NanoAnalysisArgs args)
        {
            m_Lane = args.m_Lane;
            m_FovMetrics = args.m_FovMetrics;
            m_Parameters = args.m_Parameters;
            m_ChannelImages = args.m_ChannelImages;
            m_ImageName = args.m_ImageName;
            m_FovID = args.m_FovID;
            m_ResultsPath = args.m_ResultsPath;
            m_WriteResults = args.m_WriteResults;
        }

        public TalviTo.IO.NanoLane Lane
        {
            get { return m_Lane; }
            set { m_Lane = value; }
        }
        public TalviTo.IO.NanoFovMetrix FovMetrics
        {
            get { return m_FovMetrics; }
            set { m_FovMetrics = value; }
        }
        public NanoAlgorithmOptions Parameters
        {
            get { return m_Parameters; }
            set { m_Parameters = value; }
        }
        public ArrayList ChannelImages
        {
            get { return m_ChannelImages; }
            set { m_ChannelImages = value; }
        }
        public String ImageName
        {
            get { return m_ImageName; }
            set { m_ImageName = value; }
        }
        public int FovID
        {
            get { return m_FovID; }
            set { m_FovID = value; }
        }
        public String ResultsPath
        {
            get { return m_ResultsPath; }
            set { m_ResultsPath = value; }
        }
        public bool WriteResults
        {
            get { return m_WriteResults; }
            set { m_WriteResults = value; }
        }

        private TalviTo.IO.NanoLane m_Lane;
        private TalviTo.IO.NanoFovMetrix m_FovMetrics; // data to be populated
        private NanoAlgorithmOptions m_Parameters;
        private ArrayList m_ChannelImages;
        private String m_ImageName;
        private int m_FovID;
        private String m_ResultsPath;
        private bool m_WriteResults;
    }
}
