/*
 * Shows a window while a progress model runs a named script, then hands control back to the window
 * that opened it. Loading the window starts the model, and the model's Complete event or a failed
 * start feeds OnWindowComplete. On a pass, the caller is shown again and this window closes. On a
 * failure, the error goes into the HTML instruction text, and after a five-second wait off the UI
 * thread the same completion path runs with pass forced to true, so the window closes.
 */
using Gen3Gui.DataModels;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TalviTo.Gen3.Services;
namespace Gen3Gui.Windows
{
    /// <summary>
    /// UI for auto priming
    /// </summary>
    public partial class AutoPrimeWindow : TalviToWindow
    {
        private string m_ScriptName;
        private ScriptType m_ScriptType;
        private ServiceProgressModel m_ProgressModel;
        /// <summary>
        /// Taken from the calling window; used to detect the UI thread and to marshal the delayed
        /// close back onto it.
        /// </summary>
        private Dispatcher m_Dispatcher;
        private Window m_ReturnToWindow;

        public AutoPrimeWindow(Window caller, string scriptName, ScriptType scriptType)
        {
            InitializeComponent();
            InitializeIcons();

            m_ScriptName = scriptName;
            m_ScriptType = scriptType;
            m_Dispatcher = caller.Dispatcher;
            m_ReturnToWindow = caller;
            m_ProgressModel = new ServiceProgressModel();
            // Subscribed here, before Window_Loaded calls Start, so completion raised once the
            // script runs reaches OnProgressComplete.
            m_ProgressModel.Complete += OnProgressComplete;
            DataContext = m_ProgressModel;
        }

        #region private methods
        private void AlertUserOfIssue(string sMessage)
        {
            // Create a new line in the HTML doc
            string sNewLine = "<br>";
            // For the message "X" the text becomes "Error: X<br><br>This screen will close in a
            // few seconds...", which shows as two line breaks in the HTML view.
            string sText = "Error: " + sMessage + sNewLine + sNewLine + "This screen will close in a few seconds...";
            InstHtmlFlowDocument.Text = sText;
            DelayAndComplete();
        }

        private void DelayAndComplete()
        {
            // Make sure we're not blocking the main dispatch thread
            if (m_Dispatcher.CheckAccess())
            {
                // On the UI thread the method restarts itself on a task so the sleep below does
                // not freeze the UI; that second call fails CheckAccess and goes on to wait.
                Task.Factory.StartNew(DelayAndComplete);
                return;
            }

            // Wait briefly
            Thread.Sleep(5 * 1000);

            // Pass is forced to true so the error path ends like success and does not call
            // AlertUserOfIssue again.
            m_Dispatcher.Invoke(new Action(() => { OnWindowComplete(true, string.Empty); }));
        }

        private void InitializeScreenText()
        {
            WorkflowType workflowType = WorkflowType.SamplePrep;

            ScreenType screenType = ScreenType.AutoPreppingSample;
            int screenNum = 1;
            TextType textType;

            // Formats the enum name followed by the number, e.g. "AutoPreppingSample1".
            string screenId = string.Format("{0}{1}", screenType, screenNum);

            // Title label
            textType = TextType.LocalizedLabel;
            string locLabel = GuiClientControl.StringResources.GetWorkflowText(workflowType, screenId, textType);

            // A null or empty lookup leaves the title as it already was.
            if (!string.IsNullOrEmpty(locLabel))
            {
                TitleTextBlock.Text = locLabel;
            }

            // Instructions
            textType = TextType.CompleteInstructions;
            string instructions = GuiClientControl.StringResources.GetWorkflowText(workflowType, screenId, textType);

            // Unlike the title, the instructions are assigned even when the lookup is empty.
            InstHtmlFlowDocument.Text = instructions;
        }

        private void InitializeIcons()
        {
            TitleIcon.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.ChangeReagentImmobilization);
        }

        // Event handler for the workflow provider being completed. Just relay everything to the main method.
        void OnProgressComplete(object sender, FailableEventArgs e)
        {
            OnWindowComplete(e.Pass, e.Reason);
        }

        private void OnWindowComplete(bool bPass, string sReason)
        {
            if (!bPass)
            {
                AlertUserOfIssue(sReason);
            }
            else
            {
                // Shows the window that opened this one, then closes this one.
                AnimateWindow.ShowScreen(m_ReturnToWindow);
                Close();
            }
        }
        #endregion

        #region Event handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AnimateWindow.ShowScreen(this);

            // A false return from Start goes straight to the error path, which closes the window
            // after the delay.
            if (!m_ProgressModel.Start(m_ScriptName, m_ScriptType))
            {
                AlertUserOfIssue("Failed to start the process.");
            }
        }
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool bIsVisible = (bool)e.NewValue;
        }

        #endregion
    }
}
