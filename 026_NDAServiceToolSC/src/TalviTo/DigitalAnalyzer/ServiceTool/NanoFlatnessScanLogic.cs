/*
 * Scans a grid of stage positions in a snake pattern. At each point it autofocuses and logs the
 * grid indices, the focused X, Y and Z, the best focus score and, optionally, the light-engine
 * temperature as CSV. NanoFlatnessScanOptions supplies the grid origin, step sizes and counts, the
 * focus settings and the single-channel exposure and binning. DoFlatnessScan first loads these
 * into the acquisition controller through SetState and moves to the origin. It then repeats focus,
 * log, index advance and capture for each point, carrying each point's focused Z forward as the
 * next point's starting height.
 */
using System;
using TalviTo.NanoCore;
using TalviTo.Utilities;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.IC2;

using TalviTo.IO.Constants;
using System.Drawing.Imaging;


using TalviTo.AnalyzerLib;
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Defaults to a 10 by 10 grid with 500 per step, single exposure 5 at binning 4, no inverse
    /// snake and temperature logging on.
    /// </summary>
    public class NanoFlatnessScanOptions
    {
        NanoCoordinate m_InitPos;
        int m_StepCntX;
        int m_StepCntY;
        double m_StepX;
        double m_StepY;

        FocusSetObdavo m_FocusObdavo;
        int m_SingleExpTime;
        int m_SingleBinning;
        bool m_InverseSnake;
        bool m_LogTemp;

        public NanoFlatnessScanOptions()
        {
            m_InitPos = new NanoCoordinate();
            m_StepCntX = 10;
            m_StepCntY = 10;
            m_StepX = 500;
            m_StepY = 500;

            m_FocusObdavo = new FocusSetObdavo();
            m_FocusObdavo.BinSize = 4;
            m_FocusObdavo.ExpTime = 10;
            m_FocusObdavo.EM = NANO_EMISSION_FILTER.EM640;
            m_FocusObdavo.EX = NANO_EXCITATION_FILTER.EX595;
            m_FocusObdavo.LED = NANO_LED_COLOR.YELLOW;
            m_FocusObdavo.Intensity = 5;
            // ZDelta and ZRange are written as ratios and evaluate to 0.3 and 2.4.
            m_FocusObdavo.ZDelta = 300.0/1000.0;
            m_FocusObdavo.ZRange = 2400.0/1000.0;

            m_SingleExpTime = 5;
            m_SingleBinning = 4;
            m_InverseSnake = false;
            m_LogTemp = true;
        }

        public FocusSetObdavo FocusOEM
        {
            get {return m_FocusObdavo;}
            set {m_FocusObdavo = value;}
        }
        public int SingleExpTime
        {
            get {return m_SingleExpTime;}
            set {m_SingleExpTime = value;}
        }
        public int SingleBinning
        {
            get {return m_SingleBinning;}
            set {m_SingleBinning = value;}
        }
        
        public NanoCoordinate InitPos
        {
            get { return m_InitPos; }
            set { m_InitPos = value; }
        }
        public int StepCntX
        {
            get { return m_StepCntX; }
            set { m_StepCntX = value; }
        }
        public int StepCntY
        {
            get { return m_StepCntY; }
            set { m_StepCntY = value; }
        }
        public double StepX
        {
            get { return m_StepX; }
            set { m_StepX = value; }
        }
        public double StepY
        {
            get { return m_StepY; }
            set { m_StepY = value; }
        }
        public bool InverseSnake
        {
            get { return m_InverseSnake; }
            set { m_InverseSnake = value; }
        }
        /// <summary>
        /// XmlIgnore keeps LogTemp out of XML, so an options object read back by the XML serializer
        /// keeps the constructor value true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool LogTemp
        {
            get { return m_LogTemp; }
            set { m_LogTemp = value; }
        }
    }

    public class NanoFlatnessScanLogic : NanoWorkflowLogicBase
    {
        NanoWorkflow m_Workflow;

        NanoFlatnessScanOptions m_Options;
        ImageBufferHelper m_ImageHelper;

        public NanoFlatnessScanLogic(NanoWorkflowHelper helper)
            : base(helper)
        {
            m_Type = NanoWorkflowType.FlatnessScan;
            m_Options = null;

            m_ImageHelper = null;
        }
        
        public NanoReturnState DoFlatnessScan(NanoWorkflow options)
        {
            bool b;
            m_Workflow = options;
            m_Options = options.FlatnessScanOptions;
            m_ImageHelper = new ImageBufferHelper();
            try
            {
                Apply(options);
                CreateLog("XYZ");
                LogResults("I,J,X,Y,Z,Score,Temp");
                Poster.PostProgress(0, "", 0);
                Poster.ClearImageInfo();
                // SetState loads focus and channel settings before the first move or focus call;
                // when it fails, the controller's error is already in m_Error.
                if (false == SetState())
                {
                    return NanoReturnState.Failure;
                }
                NanoCoordinate pos = m_Options.InitPos;
                // IgnoreSafeZ above zero selects the MoveTo overload without a safe Z; zero or
                // less passes ObjectiveSafeZ from the scanner configuration.
                if (m_Workflow.GeneralOptions.IgnoreSafeZ > 0)
                {
                    b = m_Helper.MoveTo(pos, m_WorkflowStatus);
                }
                else
                {
                    b = m_Helper.MoveTo(pos, m_WorkflowStatus, m_Workflow.ScannerConfig.Stage.ObjectiveSafeZ);
                }
                if (false == b)
                {
                    m_Error = m_Helper.Error;
                    return NanoReturnState.Failure;
                }
                // One display buffer is reused for every captured point.
                NanoImage image_disp = InitDispBuffer();          
                NanoCoordinate CurrPos = new NanoCoordinate(pos);
                int loopCnt_y = m_Options.StepCntY;
                int loopCnt_x = m_Options.StepCntX;
                if (m_Options.InverseSnake == true)
                {
                    loopCnt_y = m_Options.StepCntX;
                    loopCnt_x = m_Options.StepCntY;
                }
                int I = 0;
                int J = 0;
                for (int y = 0; y < loopCnt_y; ++y)
                {
                    for (int x = 0; x < loopCnt_x; ++x)
                    {
                        NanoFocusArgs vArgs = new NanoFocusArgs();
                        // The focus search starts from the current Z, which after the first point
                        // is the previous point's focused Z.
                        vArgs.ZFocusPos = CurrPos.Z;
                        if (false == m_Helper.ConfirmFocusTypeObdavo(vArgs, m_Options.FocusOEM))
                        {
                            m_Error = m_Helper.Error;
                            return NanoReturnState.Failure;
                        }
                        CurrPos.Z = vArgs.ZFocusPos;
                        string xyz = string.Format("{0},{1},{2}", I,J, NanoWorkflowHelper.ToCoordCSV(CurrPos)); 
                        Post("IJXYZ=" + xyz);
                        // The score logged is the one in the focus record at the best index.
                        NanoFocusSlice bestSlice = (NanoFocusSlice)vArgs.FocusRecords[vArgs.FocusRecordBestIndex];
                        double fvTemp = 0;
                        // The temperature column stays 0 when LogTemp is off, so every CSV line
                        // keeps seven fields.
                        if (m_Options.LogTemp == true)
                        {
                            fvTemp = m_Helper.Controller.Scanner.LightEngineGetTemperature();
                        }                      
                        LogResults(xyz + string.Format(",{0:0.0},{1:0.00}", bestSlice.Score,fvTemp));
                        if (x + 1 < loopCnt_x)
                        {
                            if (y % 2 == 0)
                            {
                                if (m_Options.InverseSnake == true)
                                {
                                    J ++;
                                }
                                else
                                {
                                    I ++;
                                }
                            }
                            else
                            {
                                if (m_Options.InverseSnake == true)
                                {
                                    J --;
                                }
                                else
                                {
                                    I --;
                                }
                            }
                        }
                        else
                        {
                            if (m_Options.InverseSnake == true)
                            {
                                I ++;
                            }
                            else
                            {
                                J ++;
                            }
                        }
                        NanoCoordinate posNext = new NanoCoordinate(m_Options.InitPos);
                        posNext.X += I * m_Options.StepX;
                        posNext.Y += J * m_Options.StepY;
                        posNext.Z = CurrPos.Z;

                        // Every point, the last included, is followed by a capture at the next
                        // computed position; after (0,1) of the 3 by 2 trace that is index (0,2).
                        // CurrPos advances only once the capture succeeds.
                        NanoAcquireResults ar = m_Helper.Controller.ImageController.CaptureChannel(posNext);
                        if (null == ar)
                        {
                            m_WorkflowStatus.Value = m_Helper.Controller.ImageController.Error;
                            return NanoReturnState.Failure;
                        }
                        CurrPos = posNext;
                        /// post image
                        NanoWorkflowHelper.Copy(ar, image_disp, 0);
                        if (true == Poster.CancellationPending)
                        {
                            return NanoReturnState.Cancel;
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                // Exceptions here are reported only as text in m_Error, without LogDoException,
                // and the finally block still closes the log.
                m_Error = "Exception: " + e.Message;
                return NanoReturnState.Exception;
            }
            finally
            {
                CloseLog();
            }
            return NanoReturnState.Success;
        }
        NanoImage InitDispBuffer()
        {
            // The display buffer is a fixed 1024 by 1344 16-bit image that does not depend on the
            // binning setting.
            int cx = 1024;
            int cy = 1344;
            return m_ImageHelper.AllocNanoImage16(cx, cy);
        }
        /// <summary>
        /// Builds one parameter set: camera binning from SingleBinning, autofocus settings
        /// converted from FocusOEM, and one channel that copies the autofocus colors and LED
        /// intensity but takes its exposure from SingleExpTime, with zero Z offset. Returns false
        /// with the controller's error if the set is rejected.
        /// </summary>
        bool SetState()
        {
            ObdavoParams obdavoParams = new ObdavoParams();
            obdavoParams.Camera = new CameraParams();
            obdavoParams.Camera.binning = (short)m_Options.SingleBinning;
            obdavoParams.AutoFocus = m_Helper.Controller.ImageController.Converter.GetFocus(m_Options.FocusOEM);
            ChannelParams cp = new ChannelParams();
            cp.emissionColor = obdavoParams.AutoFocus.emissionColor;
            cp.excitationColor = obdavoParams.AutoFocus.excitationColor;
            cp.exposureTime = (float)m_Options.SingleExpTime;
            cp.ledColor = obdavoParams.AutoFocus.ledColor;
            cp.ledIntensity = obdavoParams.AutoFocus.ledIntensity;
            cp.zOffset = 0.0;


            obdavoParams.Acquire = new AcquireParams();
            obdavoParams.Acquire.channelParams.Add(cp);
            if (false == m_Helper.Controller.ImageController.Obdavo.SetParams(obdavoParams))
            {
                m_Error = m_Helper.Controller.ImageController.Obdavo.Error;
                return false;
            }
            return true;
        }
    }
}
