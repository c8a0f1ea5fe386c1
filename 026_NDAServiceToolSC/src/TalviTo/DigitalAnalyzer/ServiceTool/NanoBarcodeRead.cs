/*
 * Runs a repeated drawer open and close barcode read test and reports how many reads failed.
 * NanoBarcodeReadLogic.DoBarcodeRead loops for the configured iteration count, reading a barcode
 * each time the drawer closes, and stores each read as a NanoBarcode in one NanoBarcodeReadData.
 * After the loop the data computes its fail and pass percentages, is handed to
 * NanoBarcodeReadOptions for display, and is written by WriteLog to the workflow log opened
 * earlier by CreateLog. A read counts as passing only when it is non-empty and made purely of
 * ASCII letters and digits.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using TalviTo.IO;
using TalviTo.NanoScout;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.Gen3.CC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Collects the reads for one slot and turns them into pass and fail percentages; Pass ends up
    /// true only when no read failed.
    /// </summary>
    public class NanoBarcodeReadData
    {
        public const int NUM_BOTTLES = 1; // the bottle-read workflow reads the one bottle barcode per iteration
        private int m_Slot;
        private ArrayList m_Data;
        private bool m_Pass;
        private double m_PercentFail;
        private double m_PercentPass;

        public NanoBarcodeReadData(int slot)
        {
            m_Slot = slot;
            m_Pass = false;
            m_Data = new ArrayList();
        }

        public int Slot
        {
            get { return m_Slot; }
            set { m_Slot = value; }
        }

        public ArrayList Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public bool Pass
        {
            get { return m_Pass; }
            set { m_Pass = value; }
        }

        public double PercentFail
        {
            get { return m_PercentFail; }
            set { m_PercentFail = value; }
        }

        public double PercentPass
        {
            get { return m_PercentPass; }
            set { m_PercentPass = value; }
        }

        public void Clear()
        {
            m_Data.Clear();
        }

        /// <summary>
        /// Counts the reads whose Pass is false and converts the count to percentages: for example,
        /// 1 failure in 4 reads gives PercentFail 25.0 and PercentPass 75.0. With no reads the
        /// division is 0.0/0, which yields NaN for both percentages while Pass stays true.
        /// </summary>
        public void ComputeResults()
        {
            int fails=0;

            foreach (NanoBarcode bc in m_Data)
            {
                if (bc.Pass == false)
                    ++fails;                
            }

            m_PercentFail = ((double)fails/m_Data.Count) * 100.0;
            m_PercentPass = 100.0 - m_PercentFail;

            m_Pass = true;
            if (fails > 0)
                m_Pass = false;             
        }
    }

    /// <summary>
    /// Holds the number of read iterations DoBarcodeRead performs; zero or less means the read loop
    /// body never runs.
    /// </summary>
    public class NanoBarcodeReadConfig
    {
        protected int m_Iterations;

        public NanoBarcodeReadConfig()
        {            
        }

        public int Iterations
        {
            get { return m_Iterations; }
            set { m_Iterations = value; }
        }
    }

    public class NanoBarcodeReadOptions
    {
        private String m_Error;
        private NanoBarcodeReadData m_Data;
        private NanoBarcodeReadConfig m_Config;
      
        public NanoBarcodeReadOptions()
        {
            m_Config = new NanoBarcodeReadConfig();
        }

        public NanoBarcodeReadConfig Config
        {
            get { return m_Config; }
            set { m_Config = value; }
        }

        public String Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        public NanoBarcodeReadData Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }
       
        /// <summary>
        /// Resets only the iteration count; Data and Error keep their values.
        /// </summary>
        public void Clear()
        {
            m_Config.Iterations = 0;
        }

        /// <summary>
        /// Builds a single display row with the failure percentage to one decimal against an
        /// expected 0.0, passing only when every read passed. Data is assigned by DoBarcodeRead
        /// after results are computed, so call this only after a run has set it.
        /// </summary>
        public ArrayList GetResultsForDisplay()
        {
            ArrayList list = new ArrayList();

 
            String name = String.Format("Percent Failed");
            NanoWorkflowResult result = new NanoWorkflowResult(name);
            result.ValueComputed = String.Format("{0:0.0}", m_Data.PercentFail);
            result.ValueExpected = String.Format("0.0");
            result.PassSpecification = m_Data.Pass;
            list.Add(result);
            
            return list;
        }
    }

    public class NanoBarcodeReadLogic : NanoWorkflowLogicBase
    {
        private NanoBarcodeReadOptions m_Options;
        private NanoBarcodeReadData m_Data;

        public NanoBarcodeReadLogic(NanoWorkflowHelper helper)
            : base(helper)
        {
            m_Type = NanoWorkflowType.BarcodeRead;
            // All reads go into one slot-1 data set created once per logic instance; that slot
            // number fills the log's Slot column.
            m_Data = new NanoBarcodeReadData(1);
         }

        private MainController Controller
        {
            get { return m_Helper.Controller; }
        }

        private void Clear()
        {
            m_Data.Clear();
        }

        /// <summary>
        /// Returns Failure on drawer or read errors, Cancel when cancellation is pending after a
        /// read, Exception when anything throws, and Success once results are computed and the log
        /// is written. The End message is posted on every path.
        /// </summary>
        public NanoReturnState DoBarcodeRead(NanoWorkflow options)
        {
            m_Options = options.BarcodeReadOptions;

            // Accepts only one or more ASCII letters or digits, so spaces, punctuation or leftover
            // control characters make the read fail.
            Regex rgx = new Regex("^[a-zA-Z0-9]+$");

            Post(String.Format("Start {0} test...", m_Type));

            try
            {
                Apply(options);

                CreateLog("Results");

                for (int i = 0; i < m_Options.Config.Iterations; i++)
                {
                    IRESULT_CODE ret;

                    bool bOpen=true;
                    // Only the first pass checks the drawer. If it is already open, the opening
                    // step is skipped; if it is closed, it is opened; any other state aborts the
                    // test. Later passes always open the drawer, because the previous pass closed
                    // it.
                    if (i==0)
                    {
                        Post("Checking drawer status...");

                        ISTATE_CODE state = Controller.SystemController.IsDrawerOpen();
                        if (state == ISTATE_CODE.DrawerOpened)
                        {
                            bOpen = false;
                        }
                        else if (state == ISTATE_CODE.DrawerClosed)
                        {
                            bOpen = true;
                        }
                        else
                        {
                            Post("Failed to check drawer state. " + Controller.SystemController.Error);
                            return NanoReturnState.Failure;
                        }
                    }

                    if (bOpen == true)
                    { 
                        Post(String.Format("Opening drawer for iteration {0}...", i+1));

                        ret = Controller.SystemController.OpenDrawer();
                        if (ret != IRESULT_CODE.R_OK)
                        {
                            m_Error = Controller.SystemController.Error;
                            return NanoReturnState.Failure;
                        }
                    }

                    Post(String.Format("Reading card barcode for iteration {0}...", i + 1));
            
                    ret = IRESULT_CODE.R_FAILED;
                    String sBarcode = null;

                    bool bReadBarcode = true;     

                    // Closing with bReadBarcode set to true makes the close also read the barcode
                    // into sBarcode.
                    ret = Controller.SystemController.CloseDrawer(bReadBarcode, ref sBarcode);
                    // A cancelled or unreadable barcode is recorded as an empty, failed read
                    // instead of ending the test; any other non-OK result aborts it.
                    if (ret == IRESULT_CODE.R_CANCELLED || ret == IRESULT_CODE.BarcodeReadError)
                    { 
                        sBarcode = "";
                    }
                    else if (ret != IRESULT_CODE.R_OK)
                    {
                        m_Error = Controller.SystemController.Error;
                        return NanoReturnState.Failure;
                    }

                    // Trailing carriage returns and line feeds are dropped before matching, so a
                    // read ending in a CR LF pair still passes if the rest is alphanumeric.
                    sBarcode = sBarcode.TrimEnd(new char[] { '\r', '\n' });

                    bool bPass=true;
                    if (bPass == true)
                    {
                        if (String.IsNullOrEmpty(sBarcode))
                            bPass = false;
                        else if (!rgx.IsMatch(sBarcode))
                        {
                            bPass = false;
                            // For a barcode that does not match, logs its length and each
                            // character with its numeric code so the offending character can be
                            // found; for example, "AB-1" posts index 2 = - = 45.
                            Post(String.Format("Barcode length = {0}.", sBarcode.Length));
                            for (int j = 0; j < sBarcode.Length; j++)
                            {
                                Post(String.Format("Barcode: letter at index {0}={1}={2}", j, sBarcode[j], (int)sBarcode[j]));
                            }
                        }
                    }
                   
                    // Each read is stored with its 1-based iteration number, its pass flag and its
                    // trimmed text.
                    NanoBarcode barcode = new NanoBarcode(i + 1, 1, bPass, sBarcode, 0.0);
                    m_Data.Data.Add(barcode);

                    m_TempStr = String.Format("Iteration={0}, Barcode={1}, Result={2}", i + 1, sBarcode,bPass);
                    Post(m_TempStr);

                    // Cancellation is checked only after a read is recorded; returning here skips
                    // the result computation and the log.
                    if (m_Helper.Poster.CancellationPending)
                        return NanoReturnState.Cancel;

                }
 
               
                Post(String.Format("Computing {0} workflow results...", m_Type));
                m_Data.ComputeResults();

                Post(String.Format("Results: {0:0.00} percent of the {1} attempts failed.", m_Data.PercentFail, m_Data.Data.Count));

                // Publishing the data to the options is what lets GetResultsForDisplay report this
                // run.
                m_Options.Data = m_Data;

                // A failed log write turns the whole run into a Failure, with m_Error shown as the
                // status value.
                if (WriteLog(options.LogFolderWorkflows) == false)
                {
                    options.Status.Value = m_Error;
                    Poster.PostFailure(options.Status);
                    return NanoReturnState.Failure;
                }

                return NanoReturnState.Success;
            }
            catch (Exception ex)
            {
                LogDoException(ex, options.Status);
                return NanoReturnState.Exception;
            }
            finally
            {
                Post(String.Format("End {0} test...", m_Type));
            }
        }

        /// <summary>
        /// Appends a header block, a one-row summary and one row per read to the log created by
        /// CreateLog. Returns false with m_Error set if no log exists or if writing throws, and
        /// closes the log whenever it exists.
        /// </summary>
        public bool WriteLog(string sFolder)
        {
            string rec = "";

            try
            {
                if (m_WorkflowLog == null)
                {
                    m_Error = String.Format("Barcode read test log not created");
                    return false;
                }

                m_WorkflowLog.Open(FileMode.Append);

                m_WorkflowLog.Append("[Header]");

                rec = String.Format("SystemTest={0}", m_Type.ToString());
                m_WorkflowLog.Append(rec);

                rec = String.Format("Timestamp={0}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
                m_WorkflowLog.Append(rec);

                rec = String.Format("InstrumentID={0}", Controller.Config.Settings.ScannerID);
                m_WorkflowLog.Append(rec);

                rec = String.Format("Iterations={0}", m_Options.Config.Iterations);
                m_WorkflowLog.Append(rec);

                m_WorkflowLog.Append("");

                rec = "Slot,ReadCount,PercentFail,PercentPass";
                m_WorkflowLog.Append(rec);

                // The summary row holds the slot, the number of reads and both percentages,
                // without number formatting.
                rec = String.Format("{0},{1},{2},{3}", m_Data.Slot, m_Data.Data.Count, m_Data.PercentFail,m_Data.PercentPass);
                m_WorkflowLog.Append(rec);

                m_WorkflowLog.Append("");

                rec = "Iteration,Slot,ReadAttempt,Barcode,Result,ElapsedTime(sec)";
                m_WorkflowLog.Append(rec);

                // The per-read rows are written in the order the reads were taken.
                foreach (NanoBarcode bc in m_Data.Data)
                {
                    rec = String.Format("{0},{1},{2},{3},{4},{5:0.000}", bc.Iteration,m_Data.Slot,bc.Count, bc.Barcode,bc.Pass, bc.ElaspedTime);
                    m_WorkflowLog.Append(rec);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to write barcode read test log - {0}", ex.Message);
                return false;
            }
            finally
            {
                if (m_WorkflowLog != null)
                    m_WorkflowLog.Close();
            }
        }
    }
};
