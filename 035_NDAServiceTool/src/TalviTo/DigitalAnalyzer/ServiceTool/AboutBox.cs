using System.Reflection;
using System.Windows.Forms;
using TalviTo.Utilities;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    // Help > About: the tool's description and file version.
    public class AboutBox : Form
    {
        /// <summary>
        /// The description heads both the caption and the label. The version line comes from
        /// NanoAssembly.GetFileVersion on this assembly.
        /// </summary>
        public AboutBox(string description)
        {
            Text = "About " + description;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(320, 90);
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = string.Format("{0}\nVersion {1}", description, NanoAssembly.GetFileVersion(Assembly.GetExecutingAssembly()))
            });
        }
    }
}
