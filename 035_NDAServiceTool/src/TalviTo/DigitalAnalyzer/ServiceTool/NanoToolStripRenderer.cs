/*
 * Paints tool strip backgrounds with the system renderer, except that a status strip drawn without
 * visual styles gets a flat fill of its own back color over the affected bounds.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoToolStripRenderer : ToolStripSystemRenderer
    { 
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            ToolStrip toolStrip = e.ToolStrip;
            Graphics graphics = e.Graphics;
            Rectangle bounds = e.AffectedBounds;
            if (toolStrip is StatusStrip)
            {
                // When visual styles are on, a status strip falls through to the system renderer
                // like any other strip, so only the classic-theme case differs.
                if (Application.RenderWithVisualStyles)
                {
                    base.OnRenderToolStripBackground(e);
                }
                else
                {
                    // The brush is disposed by the using block right after the single fill.
                    using (Brush brush = new SolidBrush(e.BackColor))
                    {
                        e.Graphics.FillRectangle(brush, bounds);
                    }
                }
            }
            else
            {
                base.OnRenderToolStripBackground(e);
            }
        }
  }
}
