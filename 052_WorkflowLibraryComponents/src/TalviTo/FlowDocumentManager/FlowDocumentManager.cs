using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;



namespace TalviTo.FlowDocumentManager
    {
    /// <summary>
    /// Methods and functions required for outputting text to the Flowdocument
    /// </summary>
    public class EvnoLiaDocument
        {
        public static string LOG_SEPARATOR = "**********************************************************************";
        private const string TIME_FORMAT = "hh:mm:ss.fff tt";

        /// <summary>
        /// The PUBLIC Default Activity message settings
        /// </summary>
        public int fontSize = 16;
        public FontWeight fontWeight = FontWeights.Bold;
        public System.Windows.Media.Color highlightForeGround = Colors.Red;


        /// <summary>
        /// Would like to use FlowDocument synchronously, because it is so easy to invoke the UI from a background thread.
        /// DANGER!! BE sure nothing in FlowDocument Manager is ever called internally so the call can't stack if it doesn't come back!
        /// (never make a call to DISPATCHER.INVOKE from a WINDOW, which also uses DISPATCHER.INVOKE
        /// </summary>
        public FlowDocument output = null;
        /// <summary>
        /// UI Thread dispatcher
        /// </summary>
        public Dispatcher UIThread = null;

        public void FlowDocumentMaintenance()
        {

            // 3) This was added so that the FlowDocument can't take up a lot of memory.
            // Each time a new message is about to be added to the UI, if we already have over 2,000 blocks, we delete 1,000 blocks from the top

            if (this.output.Blocks.Count > 2000)
            {
                List<Block> DeleteBlocks = this.output.Blocks.Take(1000).ToList();
                foreach (Block CurrentBlock in DeleteBlocks)
                {
                    this.output.Blocks.Remove(CurrentBlock);
                }
            }

        }

        public void FlowDocumentOutput(Paragraph p, List<Paragraph> args) 
            {
            if (p.Inlines.Count > 0)
                {
                this.output.Blocks.Add(p);
                }
            if (args != null)
                {
                foreach (Paragraph para in args)
                    {
                    this.output.Blocks.Add(para);
                    }
                }
            this.output.Blocks.LastBlock.BringIntoView();
        }

        // The method called when a new error message needs to be entered in the UI...
        public void OutputError(DateTime EventTime, string Message, string CodeSource, string FaultSource, string StackTrace)
        {
            //update the window data on the UI thread....
            this.UIThread.Invoke(new Action( () => 
                { 
                FlowDocumentMaintenance();
        
                // Create a paragraph that contains a red line with a specific time stamp, and error message, the code-line source, the source of the fault, and a call stack
                Paragraph p = new Paragraph();
                List<Paragraph> extendedParagraphs = new List<Paragraph>();   // All paragraphs that provide additional information below the red error line

                p.Inlines.Add(new Run(LOG_SEPARATOR));
                p.Inlines.Add(new Run(EventTime.ToLocalTime().ToString(TIME_FORMAT) + " ERROR: " + Message));

                Paragraph codeSourceParagraph = new Paragraph(new Run("Code Source: " + CodeSource));
                codeSourceParagraph.TextIndent = 50;
                codeSourceParagraph.Foreground = new SolidColorBrush(Colors.Red);

                Paragraph faultSourceParagraph = new Paragraph(new Run("Activity Source: " + FaultSource));
                faultSourceParagraph.TextIndent = 50;
                faultSourceParagraph.Foreground = new SolidColorBrush(Colors.Red);

                Paragraph stackTraceParagraph = new Paragraph(new Run(StackTrace));
                stackTraceParagraph.TextIndent = 50;
                stackTraceParagraph.Foreground = new SolidColorBrush(Colors.Red);

                extendedParagraphs.Add(faultSourceParagraph);
                extendedParagraphs.Add(codeSourceParagraph);
                extendedParagraphs.Add(stackTraceParagraph);
                p.Foreground = new SolidColorBrush(Colors.Red);

                FlowDocumentOutput(p, extendedParagraphs);


                }), System.Windows.Threading.DispatcherPriority.ContextIdle);

            }

        // The method called when a new hardware status message needs to be entered in the UI...

        public void OutputHardwareStatus(string logMsg)
        {
            //update the window data on the UI thread....
            this.UIThread.Invoke(new Action(() =>   
            {
                FlowDocumentMaintenance();

                Paragraph p = new Paragraph();

                p.Inlines.Add(new Run(logMsg));
                FlowDocumentOutput(p, null);

            }), System.Windows.Threading.DispatcherPriority.ContextIdle);

        }

        //messagebox pause
        public void OutputMessageBoxPause(string Message)
        {

            //update the window data on the UI thread....
            this.UIThread.Invoke(new Action(() => 
                { 
            FlowDocumentMaintenance();

            Paragraph p = new Paragraph();
         
            // *) Adds the message and indents it a lot
            p.Inlines.Add(new Run(Message));
            p.TextIndent = 100;
            
            FlowDocumentOutput(p, null);

            System.Windows.MessageBox.Show(Message, "Workflow Paused", MessageBoxButton.OK, MessageBoxImage.Exclamation);   
            

                }), System.Windows.Threading.DispatcherPriority.ContextIdle);



        }


        // Method F) The method called when a new informational message must be entered in the UI...
        public void OutputActivityMessage(string Message, bool Highlight)
        {
            //update the window data on the UI thread....
            this.UIThread.Invoke(new Action(() => 
                { 
            FlowDocumentMaintenance();

            Paragraph p = new Paragraph();

            p.Inlines.Add(new Run(Message));
            p.FontSize = this.fontSize;
            p.FontWeight = this.fontWeight;
            if (Highlight)
            {
                p.Foreground = new SolidColorBrush(this.highlightForeGround);
            }
            FlowDocumentOutput(p, null);

                }), System.Windows.Threading.DispatcherPriority.ContextIdle);



        }

        public void OutputImage(string ImageFile)
        {
            //update the window data on the UI thread....
            if (!string.IsNullOrEmpty(ImageFile))
            {

                this.UIThread.Invoke(new Action(() =>
                {
                    Paragraph p = new Paragraph();

                    // Create an instance of the image.
                    BitmapImage bmp = new BitmapImage();

                    // Properties must be set between BeginInit and EndInit calls.
                    bmp.BeginInit();

                    bmp.UriSource = new Uri(ImageFile, UriKind.Absolute);
                    bmp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    bmp.EndInit();

                    // Add the image to a UI component
                    System.Windows.Controls.Image Img = new System.Windows.Controls.Image();
                    Img.Source = bmp;
                    Img.Stretch = System.Windows.Media.Stretch.Uniform;

                    p.Inlines.Add(Img);

                    FlowDocumentOutput(p, null);

                    //now output the folder location...
                    Paragraph folderParagraph = new Paragraph();
                    FileInfo FI = new FileInfo(ImageFile);


                    Run r = new Run("Folder: " + FI.Directory.FullName);
                    ExternalBrowserHyperlink ExPlorer = new ExternalBrowserHyperlink(r);
                    ExPlorer.NavigateUri = new Uri("file://" + FI.Directory.FullName);
                    folderParagraph.Inlines.Add(ExPlorer);
                    FlowDocumentOutput(folderParagraph, null);


                    //now create a hyperlink to the raw file
                    Paragraph fileParagraph = new Paragraph();

                    r = new Run("File: " + ImageFile);
                    ExPlorer = new ExternalBrowserHyperlink(r);
                    ExPlorer.NavigateUri = new Uri("file:///" + ImageFile);
                    fileParagraph.Inlines.Add(ExPlorer);
                    FlowDocumentOutput(fileParagraph, null);


                }), System.Windows.Threading.DispatcherPriority.ContextIdle);

            }
        }
        }




    //this custom class enables opening links in external program (a browser or in our case file explorer)

    public class ExternalBrowserHyperlink : Hyperlink
    {
        public ExternalBrowserHyperlink(Inline inline)
            : base(inline)
        {
            this.RequestNavigate += OnRequestNavigate;
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessStartInfo ps = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(ps);
            e.Handled = true;
        }

    }
    }
