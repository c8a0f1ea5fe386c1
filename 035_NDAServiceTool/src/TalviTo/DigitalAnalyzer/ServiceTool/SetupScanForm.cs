using System;
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // Scan-from-CDF setup (and the pause dialog while scanning): the cartridge to scan and whether to scan continuously.
    public class SetupScanForm : Form
    {
        private readonly SetupScanControl m_SetupControl;
        private NanoScanController m_ScanController;
        private StatusViewHelper m_StatusHelper;

        public SetupScanForm()
        {
            Text = "Scan Setup";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 120);
            // Docking runs from the last added control to the first, so the button panel takes the
            // bottom before this fill control takes the rest.
            m_SetupControl = new SetupScanControl { Dock = DockStyle.Fill };
            Button ok = new Button { Text = "Scan", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            // Both buttons dock right. Cancel is added later and docks first, so it ends up
            // rightmost with Scan to its left.
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(m_SetupControl);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool Paused { get; set; }

        public SetupScanControl SetupControl
        {
            get { return m_SetupControl; }
        }

        public void SetupIC(NanoScanController scanController, StatusViewHelper statusHelper)
        {
            m_ScanController = scanController;
            m_StatusHelper = statusHelper;
        }

        /// <summary>
        /// On OK, each filled slot is queued with the scan controller. The first refusal shows the
        /// controller's error and keeps the form open. Cartridges queued before the refusal are not
        /// taken back.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // When shown as the pause dialog, OK queues nothing.
            if (DialogResult == DialogResult.OK && !Paused)
            {
                foreach (NanoCartridge cart in m_SetupControl.Cartridges)
                {
                    // The getter returns six slots with only index 0 set, so the null check skips
                    // the five empty ones.
                    if (cart != null && !m_ScanController.ScanAsyncAdd(cart))
                    {
                        MessageBox.Show(this, m_ScanController.Error, Text);
                        e.Cancel = true;
                        break;
                    }
                }
            }
            base.OnFormClosing(e);
        }

        public void ClearScanState()
        {
            // This clears only the typed ID. The getter still builds a cartridge from the
            // now-empty text box.
            m_SetupControl.Cartridges = new NanoCartridge[0];
        }

        public void Apply(NanoCartridge[] cartridges)
        {
            m_SetupControl.Cartridges = cartridges;
        }
    }

    public class SetupScanControl : UserControl
    {
        private readonly TextBox m_CartridgeId = new TextBox { Dock = DockStyle.Top };
        private readonly CheckBox m_Continuous = new CheckBox { Text = "Scan continuously", Dock = DockStyle.Top };

        public SetupScanControl()
        {
            Controls.Add(m_Continuous);
            Controls.Add(m_CartridgeId);
            // Added last, so it docks at the top first. Reading down: label, ID box, checkbox.
            Controls.Add(new Label { Text = "Cartridge ID", Dock = DockStyle.Top });
        }

        public bool ScanContinuously
        {
            get { return m_Continuous.Checked; }
            set { m_Continuous.Checked = value; }
        }

        // One cartridge per stage slot (NanoScanLogic reads slots 0..5 on reruns): the one typed in, in slot 1 (index 0),
        // with lane 1 as SetupLaneControl sets it up by default but for FOV count 8, the most the shipped default checkerboard holds.
        public NanoCartridge[] Cartridges
        {
            get
            {
                NanoCartridge cart = new NanoCartridge();
                cart.ID = m_CartridgeId.Text;
                cart.Index = 0;
                cart.Date = NanoDateTime.Now.Date;
                NanoLane lane = new NanoLane { ID = 1, FovCount = 8, SampleID = "s1" };
                lane.Sample.ID = "s1";
                lane.Sample.GeneRLF = "n6_vDV1-pBBs-972c";
                cart.LaneList.Add(lane.ID, lane);
                // Six slots, one per stage slot. cart.Index 0 puts the typed cartridge in the
                // first.
                NanoCartridge[] slots = new NanoCartridge[6];
                slots[cart.Index] = cart;
                return slots;
            }
            // Only element 0's ID is kept. Null or empty clears the box.
            set { m_CartridgeId.Text = (value != null && value.Length > 0) ? value[0].ID : string.Empty; }
        }
    }
}
