/*
 * Runs a bottle barcode read test. DoBarcodeRead reads the bottle barcode once per configured
 * iteration, judges each read and records it as a NanoBarcode in a NanoBarcodeReadData. It then
 * computes the failure percentage and writes a results log. NanoBottleReadOptions carries the
 * iteration count in and receives the collected data, which GetResultsForDisplay turns into a
 * display row. WriteLog relies on the log that DoBarcodeRead creates at its start.
 */
using System;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using System.IO;
using TalviTo.Gen3.CC;
using nCounterHW.Shared.Types;
using TalviTo.DigitalAnalyzer.SC2;
using System.Text.RegularExpressions;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // contains configuration settings, BarcodeReadData and error state information
    public class NanoBottleReadOptions
    {
        private string m_Error;
        private NanoBarcodeReadData m_Data;
        private NanoBottleReadConfig m_Config;

        public NanoBottleReadOptions()
        {
            m_Config = new NanoBottleReadConfig();
        }

        public NanoBottleReadConfig Config
        {
            get { return m_Config; }
            set { m_Config = value; }
        }

        public string Error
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
        /// Resets only the iteration count; Error and Data keep their values.
        /// </summary>
        public void Clear()
        {
            m_Config.Iterations = 0;
        }

        /// <summary>
        /// Builds one display row comparing the percentage of failed reads, to one decimal, with an
        /// expected 0.0, and takes the pass flag from the data. Data is set only by DoBarcodeRead,
        /// so calling this before a run dereferences null.
        /// </summary>
        public System.Collections.ArrayList GetResultsForDisplay()
        {
            System.Collections.ArrayList oList = new System.Collections.ArrayList();

            string name = string.Format("Percent Failed");
            NanoWorkflowResult result = new NanoWorkflowResult(name);
            result.ValueComputed = string.Format("{0:0.0}", m_Data.PercentFail);
            result.ValueExpected = string.Format("0.0");
            result.PassSpecification = m_Data.Pass;
            oList.Add(result);
            return oList;
        }
    }

    // bottle read config; contains iterations
    public class NanoBottleReadConfig
    {
        protected int m_Iterations;

        public NanoBottleReadConfig()
        {
            m_Iterations = 0;
        }

        public int Iterations
        {
            set { m_Iterations = value; }
            get { return m_Iterations; }
        }
    }

    public class NanoBottleReadLogic :NanoWorkflowLogicBase
    {
        private NanoBottleReadOptions m_Options;
        private NanoBarcodeReadData m_Data;

        public NanoBottleReadLogic(NanoWorkflowHelper helper)
            : base(helper)
        {
            m_Type = TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoWorkflowType.BarcodeReadBottle;
            // Created once per logic object. DoBarcodeRead appends to it and does not clear it
            // first.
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

        public NanoReturnState DoBarcodeRead(NanoWorkflow options)
        {
            m_Options = options.BottleReadOptions;

            // A read passes only if the barcode is non-empty and consists entirely of ASCII
            // letters and digits. The pattern is anchored at both ends, so a trailing space or
            // dash fails.
            Regex regex = new Regex("^[A-Za-z0-9]+$", RegexOptions.None) /* TalviTo.IO.Constants is a namespace */;

            Post(string.Format("Start {0} test...", m_Type));
            try
            {
                Apply(options);
                CreateLog("Results");
                for (int iter = 0; iter < m_Options.Config.Iterations; ++iter)
                {
                    Post(string.Format("Reading bottle barcode for iteration {0}...", iter + 1));


                    IRESULT_CODE result;
                    bool readOK = true;
                    string barcode = null;
                    // A non-success result code marks the read as failed and posts the
                    // controller's error; the barcode text is then not checked.
                    result = Controller.SystemController.ReadBottleBarcode(BOTTLE_TYPE.BOTTLE_TYPE_WELLION, out barcode);
                    if (result != IRESULT_CODE.IRESULT_SUCCESS)
                    {
                        readOK = false;
                        Post(string.Format("Failed to read barcode: {0}", Controller.SystemController.Error));
                    }
                    if (readOK)
                    {
                        if (barcode == null || barcode.Length == 0)
                        {
                            readOK = false;
                        }
                        else if (!regex.IsMatch(barcode))
                        {
                            readOK = false;
                        }
                    }

                    // Each attempt is recorded with an iteration number starting at 1, the bottle
                    // count constant and an elapsed time of 0.
                    NanoBarcode info = new NanoBarcode(iter + 1, NanoBarcodeReadData.NUM_BOTTLES, readOK, barcode, 0);
                    m_Data.Data.Add(info);
                    m_TempStr = string.Format("Iteration={0}, Barcode={1}, Result={2}", iter+1, barcode, readOK);
                    Post(m_TempStr);
                    // Cancellation is checked after the attempt is recorded. Returning Cancel
                    // skips computing results and writing the log.
                    if (m_Helper.Poster.CancellationPending)
                    {
                        return NanoReturnState.Cancel;
                    }
                }
                Post(string.Format("Computing {0} workflow results...", m_Type));
                m_Data.ComputeResults();


                Post(string.Format("Results: {0:0.00} percent of the {1} attempts failed.", m_Data.PercentFail, m_Data.Data.Count));
                // Publishes the data to the options for GetResultsForDisplay.
                m_Options.Data = m_Data;

                if (!WriteLog(options.LogFolderWorkflows))
                {
                    options.Status.Value = m_Error;
                    Poster.PostFailure(options.Status);
                    return NanoReturnState.Failure;
                }
                return NanoReturnState.Success;
            }
            catch (Exception e)
            {
                LogDoException(e, options.Status);
                return NanoReturnState.Exception;
            }
            finally
            {
                // Posted on every exit, including Cancel and exceptions.
                Post(string.Format("End {0} test...", m_Type));
            }
        }

        /// <summary>
        /// Appends the results to the log made by CreateLog in three parts. First comes a header
        /// with test type, timestamp, instrument ID and iterations, then a one-line summary for the
        /// slot, then one CSV row per recorded attempt. The log is closed in the finally block
        /// whether or not writing succeeded. Errors return false with m_Error set.
        /// </summary>
        public bool WriteLog(string sFolder)
        {
            string sEntry = "";
            try
            {
                if (m_WorkflowLog == null)
                {
                    m_Error = string.Format("Barcode read test log not created");
                    return false;
                }

                m_WorkflowLog.Open(FileMode.Append);
                m_WorkflowLog.Append("[Header]");
                sEntry = string.Format("SystemTest={0}", this.m_Type+"");
                m_WorkflowLog.Append(sEntry);
                sEntry = string.Format("Timestamp={0}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
                m_WorkflowLog.Append(sEntry);
                sEntry = string.Format("InstrumentID={0}", Controller.Config.Settings.ScannerID);
                m_WorkflowLog.Append(sEntry);
                sEntry = string.Format("Iterations={0}", m_Options.Config.Iterations);
                m_WorkflowLog.Append(sEntry);

                m_WorkflowLog.Append("");
                sEntry = string.Format("Slot,ReadCount,PercentFail,PercentPass");
                m_WorkflowLog.Append(sEntry);
                sEntry = string.Format("{0},{1},{2},{3}", m_Data.Slot, m_Data.Data.Count, m_Data.PercentFail, m_Data.PercentPass);
                m_WorkflowLog.Append(sEntry);

                m_WorkflowLog.Append("");
                sEntry = string.Format("Iteration,Slot,ReadAttempt,Barcode,Result,ElapsedTime(sec)");
                m_WorkflowLog.Append(sEntry);

                foreach (NanoBarcode oInfo in m_Data.Data)
                {
                    sEntry = string.Format("{0},{1},{2},{3},{4},{5:0.000}", oInfo.Iteration, m_Data.Slot, oInfo.Count, oInfo.Barcode, oInfo.Pass, oInfo.ElaspedTime);
                    m_WorkflowLog.Append(sEntry);
                }

                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to write barcode read test log - {0}", e.Message);
                return false;
            }
            finally
            {
                if (m_WorkflowLog != null)
                {
                    m_WorkflowLog.Close();
                }
            }
        }
    }
}
