/*
 * Shows scan results as a translucent text overlay. Results arrive through the two public event
 * handlers or ClearResults, and each funnels into UpdateInfo, which stores the latest object and
 * requests a repaint on the UI thread. OnPaint then picks a layout from the stored object's type:
 * a two-line title box, a seven-row numeric table, or a message list. A separate reference keeps
 * the result with the highest average intensity, shown in the table's first row.
 */
using TalviTo.DigitalAnalyzer.SC2;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class ImageResultsPanel : Panel
    {
        /// <summary>
        /// Result with the highest AverageIntensity so far; starts as an empty instance so the
        /// comparison in UpdateInfo never meets null.
        /// </summary>
        private NanoImageResults m_ResultsMax;
        /// <summary>
        /// Latest thing to draw: a ScanImageProcessedEventArgs, a NanoImageResults or null; typed
        /// object because OnPaint picks the layout from its runtime type.
        /// </summary>
        private object m_Results;

        public ImageResultsPanel()
        {
            m_ResultsMax = new NanoImageResults();
            m_Results = null;
            AdjustComponent();
        }

        private void AdjustComponent()
        {
            SuspendLayout();
            // These styles plus double buffering send all drawing through OnPaint;
            // transparent-back support is required before BackColor can be Color.Transparent.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.Transparent;
            DoubleBuffered = true;
            Size = new Size(340, 210);
            Visible = true;
            ResumeLayout(false);
        }

        public void ClearResults()
        {
            // The maximum is reset before the empty result is passed on, so that result's
            // comparison starts from the cleared value.
            m_ResultsMax.Clear();
            UpdateInfo(new NanoImageResults());
        }

        private void HighlightInformationResults(Graphics g, ScanImageProcessedEventArgs results)
        {
            const int NumLines = 2;

            string strTitle = string.Format("{0}", results.Title);
            string strInfo = string.Format("{0}", results.ResultsFileTag);

            Pen drawPen = new Pen(Color.Black);
            SolidBrush backBrush = new SolidBrush(Color.FromArgb(0xB4, 0xC0, 0xC0, 0xC0));
            Font drawFont = new Font("Arial", 18, FontStyle.Bold);
            SolidBrush drawBrush = new SolidBrush(Color.Red);
            SolidBrush drawBrushGreen = new SolidBrush(Color.Green);
            StringFormat drawFormat = new StringFormat();
            drawFormat.FormatFlags = StringFormatFlags.NoClip;

            // Box width comes from the file-tag line only, plus 5 pixels of margin; height is two
            // rows of that measured height.
            SizeF drawSizeTest = g.MeasureString(strInfo, drawFont);
            float calcWidth = drawSizeTest.Width + 5;
            float calcHeight = drawSizeTest.Height * NumLines;
            float whereX = 0;
            float whereY = 0;
            float rowHeight = drawSizeTest.Height;

            //  Background of description
            Rectangle roundRec = new Rectangle((int)whereX, (int)whereY, (int)calcWidth, (int)calcHeight);
            g.FillRectangle(backBrush, roundRec);
            g.DrawRectangle(drawPen, roundRec);

            //  Draw description lines
            g.DrawString(strTitle, drawFont, drawBrush, whereX, whereY, drawFormat);
            whereY += rowHeight;
            g.DrawString(strInfo, drawFont, drawBrush, whereX, whereY, drawFormat);
        }

        private void HighlightInformationZScan(Graphics g, NanoImageResults results)
        {
            const int NumFields = 7;
            // Captions and values are parallel arrays; index i of each shares one row.
            string[] naItems = new string[NumFields] { "Max Avg Intensity: ",
                                                        "Avg Intensity: ",
                                                        "Z Position: ",
                                                        "Focus Score NW: ",
                                                        "Focus Score NE: ",
                                                        "Focus Score SE: ",
                                                        "Focus Score SW: " };

            // Slot 0 is filled below from the tracked maximum, not from this result.
            string[] naValues = new string[NumFields] { "",
                                                        string.Format("{0:0.00}", results.AverageIntensity),
                                                        string.Format("{0:0.00}", results.ZPosition),
                                                        string.Format("{0:0.00}", results.FocusScoreCorners.NW),
                                                        string.Format("{0:0.00}", results.FocusScoreCorners.NE),
                                                        string.Format("{0:0.00}", results.FocusScoreCorners.SE),
                                                        string.Format("{0:0.00}", results.FocusScoreCorners.SW)};

            //  Add maximum tracking for values where needed
            if ((m_ResultsMax != null))
            {
                // Example: averages 10.0, 25.5, 18.0 in turn leave this row at 25.50 while the
                // next row shows 18.00.
                naValues[0] = string.Format("{0:0.00}", m_ResultsMax.AverageIntensity);
            }

            Font drawFont = new Font("Arial", 18, FontStyle.Bold);
            SolidBrush drawBrushCaption = new SolidBrush(Color.DarkBlue);
            SolidBrush drawBrushValue = new SolidBrush(Color.Blue);
            StringFormat drawFormat = new StringFormat();
            drawFormat.FormatFlags = StringFormatFlags.NoClip;

            SizeF drawSizeTest = g.MeasureString(naItems[0], drawFont);
            float whereX = 0;
            float whereY = 0;
            float rowHeight = drawSizeTest.Height;

            //  Solid background
            Pen drawPen = new Pen(Color.Black);
            SolidBrush backBrush = new SolidBrush(Color.FromArgb(0xD2, 0xC0, 0xC0, 0xC0));
            // One pixel less in each size keeps the right and bottom border lines inside the
            // panel.
            Rectangle roundRec = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            g.FillRectangle(backBrush, roundRec);
            g.DrawRectangle(drawPen, roundRec);

            //  Draw description lines
            for (int idx = 0; idx < NumFields; idx++)
            {
                // Each value starts where its own caption ends, so values are not column-aligned.
                float posValue = whereX + g.MeasureString(naItems[idx], drawFont).Width;

                g.DrawString(naItems[idx], drawFont, drawBrushCaption, whereX, whereY, drawFormat);
                g.DrawString(naValues[idx], drawFont, drawBrushValue, posValue, whereY, drawFormat);
                whereY += rowHeight;
            }    
        }

        private void HighlightMessages(Graphics g, NanoImageResults results)
        {
            //  Initial dimension of info detail
            string strSizeTest = "123456789_123456789_12345";
            // Box height scales with message count; an empty list gives a zero-height box and no
            // lines.
            int numLines = results.Messages.Count;

            Pen drawPen = new Pen(Color.Black);
            SolidBrush backBrush = new SolidBrush(Color.FromArgb(0xB4, 0xC0, 0xC0, 0xC0));
            Font drawFont = new Font("Arial", 18, FontStyle.Bold);
            SolidBrush drawBrush = new SolidBrush(Color.Red);
            StringFormat drawFormat = new StringFormat();
            drawFormat.FormatFlags = StringFormatFlags.NoClip;

            // Width is set by the 25-character sample, not by the messages; NoClip lets longer
            // text still draw past the box.
            SizeF drawSizeTest = g.MeasureString(strSizeTest, drawFont);
            float calcWidth = drawSizeTest.Width + 5;
            float calcHeight = drawSizeTest.Height * numLines;
            float whereX = 0;
            float whereY = 0;
            float rowHeight = drawSizeTest.Height;

            //  Background of description
            Rectangle roundRec = new Rectangle(0, 0, (int)calcWidth, (int)calcHeight);
            g.FillRectangle(backBrush, roundRec);
            g.DrawRectangle(drawPen, roundRec);

            //  Draw description lines
            for (int idx = 0; idx < numLines; idx++)
            {
                g.DrawString(results.Messages[idx], drawFont, drawBrush, whereX, whereY, drawFormat);
                whereY += rowHeight;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Reading the field once keeps a result swapped in by UpdateInfo from changing between
            // the type test and the cast.
            Object obj = m_Results;

            if (obj != null)
            {
                if (obj is ScanImageProcessedEventArgs)
                {
                    HighlightInformationResults(e.Graphics, obj as ScanImageProcessedEventArgs);
                    return;
                }
                else if (m_Results is NanoImageResults)
                {
                    // A null Messages list selects the numeric table; any list, even an empty one,
                    // selects the message layout.
                    NanoImageResults nanoResults = obj as NanoImageResults;

                    //  Results of image feedback are a mixture of calculated and detailed messages
                    if (nanoResults.Messages == null)
                    {
                        HighlightInformationZScan(e.Graphics, nanoResults);
                    }
                    else
                    {
                        HighlightMessages(e.Graphics, nanoResults);
                    }
                    return;
                }
            }
            else
            {
                // With nothing stored, base painting leaves the transparent background; a stored
                // object of another type paints nothing.
                base.OnPaint(e);
            }
        }

        public void OnScanImageProcessed(object sender, ScanImageProcessedEventArgs args)
        {
            UpdateInfo(args);
        }

        public void OnScanImageScored(object sender, ScanImageScoredEventArgs args)
        {
            // A scored event without image info clears the panel and resets the maximum.
            if (args.ImageInfo != null)
                UpdateInfo(args.ImageInfo);
            else
                ClearResults();
        }

        private void UpdateInfo(NanoImageResults results)
        {
            //  This code tracks the maximum average intensity
            if (results.AverageIntensity > m_ResultsMax.AverageIntensity)
            {
                // Strictly greater, so an equal average keeps the earlier result.
                m_ResultsMax = results;
            }

            // The cast selects the object overload; without it this call would bind to itself and
            // recurse.
            UpdateInfo((Object)results);
        }

        private void UpdateInfo(Object obj)
        {
            m_Results = obj;

            // Handlers may run off the UI thread; BeginInvoke queues the repaint there without
            // waiting for it.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Invalidate));
            }
            else
            {
                Invalidate();
            }
        }
    }
}
