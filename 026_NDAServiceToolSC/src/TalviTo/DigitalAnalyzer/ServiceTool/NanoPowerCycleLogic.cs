/*
 * Runs a repeated hardware power-cycle test. DoPowerCycle stores the options, opens a log and
 * calls Start once per iteration, waiting between cycles. Each Start checks that the scanner is
 * ready, counts down, stops the hardware subsystems, counts down again, restarts them and checks
 * readiness again. Every step's message goes to both LogResults and Post.
 * Poster.CancellationPending is polled between steps and after every one-second sleep, and a
 * cancel request ends the run with Cancel. The first cycle that does not return Success ends the
 * whole run with its state, and exceptions are logged and returned as Exception.
 */
using System;
using System.Threading;
using TalviTo.Gen3.CC;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Each Wait value is a count of one-second sleeps, not milliseconds, and Iterations is the
    /// number of Start calls DoPowerCycle makes.
    /// </summary>
    public class NanoPowerCycleOptions
    {
        private int m_Iterations;
        private int m_WaitBetweenPowerCycle;
        private int m_WaitBetweenPowerDown;
        private int m_WaitBetweenPowerUp;

        public NanoPowerCycleOptions()
        { }
        public int Iterations
        {
            get { return m_Iterations; }
            set { m_Iterations = value; }
        }
        public int WaitBetweenPowerCycle
        {
            get { return m_WaitBetweenPowerCycle; }
            set { m_WaitBetweenPowerCycle = value; }
        }
        public int WaitBetweenPowerDown
        {
            get { return m_WaitBetweenPowerDown; }
            set { m_WaitBetweenPowerDown = value; }
        }
        public int WaitBetweenPowerUp
        {
            get { return m_WaitBetweenPowerUp; }
            set { m_WaitBetweenPowerUp = value; }
        }
    }
    public class NanoPowerCycleLogic : NanoWorkflowLogicBase
    {
        /// <summary>
        /// Only DoPowerCycle assigns this field, so Start must not be called before it.
        /// </summary>
        private NanoPowerCycleOptions m_Options; 

        public NanoPowerCycleLogic(NanoWorkflowHelper helper) : base(helper) 
        {
            m_Type = NanoWorkflowType.PowerCycle;
        }
        private MainController Controller
        {
            get { return m_Helper.Controller; }
        }

        /// <summary>
        /// Returns Success only if the readiness check, the stop, the start and the second
        /// readiness check all return SUCCESS. A failing controller call appends
        /// GetScannerErrorInfo to the message and returns Failure at once, leaving the hardware as
        /// that step left it.
        /// </summary>
        public NanoReturnState Start(NanoWorkflow options)
        {
            IRESULT_CODE ires = IRESULT_CODE.SUCCESS;
            int delaySec = 0;
            string message = "";
            try
            {
                if(Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }
                message = "Checking if scanner is ready...";
                LogResults(message);
                Post(message);
                // A cycle does not begin unless the controller reports SUCCESS for readiness.
                ires = Controller.SystemController.SystemIsReady();
                if (ires != IRESULT_CODE.SUCCESS)
                {
                    message = "Scanner not ready. " + m_Helper.GetScannerErrorInfo();
                    LogResults(message);
                    Post(message);
                    return NanoReturnState.Failure;
                }
                if (Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }

                // Wait.
                delaySec = m_Options.WaitBetweenPowerDown;
                message = string.Format("Waiting {0}sec before next power down...", delaySec);
                LogResults(message);
                Post(message);
                // The countdown includes zero, so it sleeps delaySec + 1 times. A wait of 3 posts
                // 3, 2, 1, 0 and sleeps four seconds, and a negative wait skips the loop.
                for (int i = delaySec; i >= 0; --i)
                {
                    message = string.Format("Time remaining before next power down...{0}sec", i);
                    LogResults(message);
                    Post(message);
                    Thread.Sleep(1000);
                    if (Poster.CancellationPending)
                    {
                        return NanoReturnState.Cancel;
                    }
                }                
 
                if (Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }                
                message = "Stopping HW subsystems...";
                LogResults(message);
                Post(message);
                // A cancel seen in the check right after this leaves the subsystems stopped,
                // because Start returns before the power-up step.
                ires = Controller.SystemController.SystemStop();
                if (ires != IRESULT_CODE.SUCCESS)
                {
                    message = "Failed to stop HW. " + m_Helper.GetScannerErrorInfo();
                    LogResults(message);
                    Post(message);
                    return NanoReturnState.Failure;
                }
                if (Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }

                // Wait.
                delaySec = m_Options.WaitBetweenPowerUp;
                message = string.Format("Waiting {0}sec before next power up...", delaySec);
                LogResults(message);
                Post(message);
                // Same countdown that includes zero, using WaitBetweenPowerUp.
                for (int i = delaySec; i >= 0; --i)
                {
                    message = string.Format("Time remaining before next power up...{0}sec", i);
                    LogResults(message);
                    Post(message);
                    Thread.Sleep(1000);
                    if (Poster.CancellationPending)
                    {
                        return NanoReturnState.Cancel;
                    }
                }
                
                if (Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }
                message = "Starting HW subsystems...";
                LogResults(message);
                Post(message);
                // A failure here returns Failure with the subsystems still stopped.
                ires = Controller.SystemController.SystemStart();
                if (ires != IRESULT_CODE.SUCCESS)
                {
                    message = "Failed to start HW. " + m_Helper.GetScannerErrorInfo();
                    LogResults(message);
                    Post(message);
                    return NanoReturnState.Failure;
                }
                if (Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }

                // Check anyways.
                message = "Checking if scanner is ready...";
                LogResults(message);
                Post(message);
                // Confirms that the restart brought the scanner back to a ready state before the
                // cycle counts as a success.
                ires = Controller.SystemController.SystemIsReady();
                if (ires != IRESULT_CODE.SUCCESS)
                {
                    message = "Scanner not ready. " + m_Helper.GetScannerErrorInfo();
                    LogResults(message);
                    Post(message);
                    return NanoReturnState.Failure;
                }
                if (Poster.CancellationPending)
                {
                    return NanoReturnState.Cancel;
                }
                return NanoReturnState.Success;
            }
            catch (Exception ex)
            {
                // An exception from any controller call ends this cycle with Exception instead of
                // propagating to DoPowerCycle.
                LogDoException(ex, options.Status);
                return NanoReturnState.Exception;
            }
        }
        /// <summary>
        /// Returns Success after all iterations succeed, or else the first cycle state other than
        /// Success, Cancel, or Exception. If Iterations is zero or less, the loop is skipped and
        /// Success is returned with only the start and end banners logged.
        /// </summary>
        public NanoReturnState DoPowerCycle(NanoWorkflow options)
        {
            m_Options = options.PowerCycleOptions;                       

            string message = "";
            int delaySec = 0;
            try
            {
                // Apply and CreateLog run inside the try, so their exceptions also reach the catch
                // and the finally block.
                Apply(options);
                CreateLog("PowerCycle");

                message = string.Format("Start {0}", m_Type);
                LogResults("---------------------------");
                LogResults(message);
                LogResults("---------------------------");
                Post(message);
                // Cycles are numbered from 1, so the posted labels read Cycle 1 to Cycle N.
                for (int iter = 1; iter <= m_Options.Iterations; ++iter)
                {
                    message = string.Format("Start Cycle {0}", iter);
                    LogResults(message);
                    Post(message);
                    // A cycle that returns Failure, Cancel or Exception still gets its End Cycle
                    // line before the run returns that state.
                    NanoReturnState cycleState = Start(options);
                    if (cycleState != NanoReturnState.Success)
                    {
                        message = string.Format("End Cycle {0}", iter);
                        LogResults(message);
                        Post(message);
                        return cycleState;
                    }
                    options.Status.Type = NanoStatusType.Message;
                    message = string.Format("End Cycle {0}", iter);
                    LogResults(message);
                    Post(message);

                    if (Poster.CancellationPending)
                    {
                        return NanoReturnState.Cancel;
                    }
                    // Breaks before the wait on the last iteration, so Iterations 3 gives two
                    // between-cycle waits, not three.
                    if (iter == options.PowerCycleOptions.Iterations)
                    {
                        break;
                    }

                    // Wait.
                    delaySec = options.PowerCycleOptions.WaitBetweenPowerCycle;
                    message = string.Format("Waiting {0}sec before next power cycle...", delaySec);
                    LogResults(message);
                    Post(message);
                    // Same countdown that includes zero: a WaitBetweenPowerCycle of 2 gives three
                    // one-second sleeps.
                    for (int i = delaySec; i >= 0; --i)
                    {
                        message = string.Format("Time remaining before next power cycle...{0}sec", i);
                        LogResults(message);
                        Post(message);
                        Thread.Sleep(1000);
                        if (Poster.CancellationPending)
                        {
                            return NanoReturnState.Cancel;
                        }
                    }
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
                // Runs on every return path, including Cancel, Failure and Exception. The end
                // banner is therefore always logged, stored in options.Status.Value and posted,
                // and CloseLog is always called.
                message = string.Format("End {0}", m_Type);
                LogResults("---------------------------");
                LogResults(message);
                LogResults("---------------------------");
                options.Status.Value = message; 
                Post(message);
                CloseLog();                
            }
        }
    }
}
