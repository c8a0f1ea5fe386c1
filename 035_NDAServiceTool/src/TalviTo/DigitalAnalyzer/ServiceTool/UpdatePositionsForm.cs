using System.Windows.Forms;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // Update Positions workflow options: shows the configured slot-1 position and takes the desired one.
    public class UpdatePositionsForm : Form
    {
        private readonly NumericUpDown[] m_Axes = new NumericUpDown[3];

        public UpdatePositionsForm()
        {
            Text = "Update Positions";
            ClientSize = new System.Drawing.Size(300, 140);
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            string[] names = { "X", "Y", "Z" };
            for (int i = 0; i < 3; i++)
            {
                panel.Controls.Add(new Label { Text = names[i], AutoSize = true });
                // SetCurrentPosition needs every axis within -1000..1000. Outside that range
                // NumericUpDown.Value throws ArgumentOutOfRangeException.
                m_Axes[i] = new NumericUpDown { DecimalPlaces = 3, Minimum = -1000, Maximum = 1000 };
                panel.Controls.Add(m_Axes[i]);
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void SetCurrentPosition(NanoCoordinate pos)
        {
            m_Axes[0].Value = (decimal)pos.X;
            m_Axes[1].Value = (decimal)pos.Y;
            m_Axes[2].Value = (decimal)pos.Z;
        }

        /// <summary>
        /// Builds a new coordinate from the boxes, in X, Y, Z order.
        /// </summary>
        public NanoCoordinate GetDesiredPosition()
        {
            NanoCoordinate pos = new NanoCoordinate();
            pos.X = (double)m_Axes[0].Value;
            pos.Y = (double)m_Axes[1].Value;
            pos.Z = (double)m_Axes[2].Value;
            return pos;
        }
    }
}
