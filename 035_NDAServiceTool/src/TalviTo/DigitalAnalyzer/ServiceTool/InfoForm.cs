/*
 * Fixed, topmost dialog showing a caption and a message; the Message property reads or replaces
 * the label text.
 */
using System;
using System.Windows.Forms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public partial class InfoForm : Form
    {
        public InfoForm(string strTitle, string strMessage)
        {
            InitializeComponent();

            Text = strTitle;
            InformationLabel.Text = strMessage;

        }

        public string Message
        {
            get { return InformationLabel.Text; }
            set { InformationLabel.Text = value; }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog and returns OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
