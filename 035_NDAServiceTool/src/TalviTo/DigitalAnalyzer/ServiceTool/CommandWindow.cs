using System;
using System.Drawing;
using System.Windows.Forms;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // The Commander window (Tools menu): runs the CommandHelper's stage and drawer commands on the connected
    // scanner and, while polling is on, shows the stage position.
    public class CommandWindow : Form
    {
        private readonly CommandHelper m_Helper;
        private readonly Timer m_PollTimer;
        private readonly Label m_PositionLabel;
        private string m_Error;

        /// <summary>
        /// Each command returns false on failure, and the helper's Error then replaces the position
        /// text. Polling stays off until Initialize succeeds, because a new WinForms Timer starts
        /// disabled.
        /// </summary>
        public CommandWindow(CommandHelper helper, string caption)
        {
            m_Helper = helper;
            Text = caption;
            ClientSize = new Size(360, 150);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill };
            AddButton(buttons, "Move to Load", delegate { return m_Helper.MoveToLoadAsync(); });
            AddButton(buttons, "Open Drawer", delegate { return m_Helper.OpenDrawerAsync(); });
            AddButton(buttons, "Close Drawer", delegate { return m_Helper.CloseDrawerAsync(); });
            AddButton(buttons, "Toggle Logo", delegate { return m_Helper.ToggleLogoAsync(); });
            // CancelAsync returns nothing, so Cancel always counts as succeeded and never shows
            // the helper's error.
            AddButton(buttons, "Cancel", delegate { m_Helper.CancelAsync(); return true; });
            m_PositionLabel = new Label { Dock = DockStyle.Bottom, Height = 24 };
            Controls.Add(buttons);
            Controls.Add(m_PositionLabel);
            // Ticks twice a second. Each tick goes through ScanController, which Initialize checks
            // before it enables the timer.
            m_PollTimer = new Timer { Interval = 500 };
            m_PollTimer.Tick += delegate { ShowStagePosition(); };
        }

        public string Error
        {
            get { return m_Error; }
        }

        public bool PollStagePosition
        {
            get { return m_PollTimer.Enabled; }
            set { m_PollTimer.Enabled = value; }
        }

        // The commands need a scan controller; without one the window does not start.
        public bool Initialize()
        {
            m_Error = null;
            if (m_Helper == null || m_Helper.ScanController == null)
            {
                m_Error = "no scan controller is connected";
                return false;
            }
            PollStagePosition = true;
            return true;
        }

        private void ShowStagePosition()
        {
            NanoCoordinate pos = m_Helper.ScanController.GetNanoScanner().GetStagePosition();
            // A null position clears the label. Otherwise three decimals are shown, e.g. "X 1.500
            // Y 0.000  Z 12.250".
            m_PositionLabel.Text = pos == null ? string.Empty : string.Format("X {0:0.000}  Y {1:0.000}  Z {2:0.000}", pos.X, pos.Y, pos.Z);
        }

        private void AddButton(Control parent, string text, Func<bool> command)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += delegate
            {
                if (!command())
                {
                    m_PositionLabel.Text = m_Helper.Error;
                }
            };
            parent.Controls.Add(button);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_PollTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
