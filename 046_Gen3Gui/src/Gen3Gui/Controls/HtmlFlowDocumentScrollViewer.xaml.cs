/*
 * A user control that shows HTML as a flow document. Setting Text converts the HTML to XAML and
 * loads it into the inner viewer's document. Setting HtmlStyle looks up a style resource by that
 * key and applies it. Both handlers reuse the viewer's current document or create a new one, then
 * assign it back to the viewer.
 */
namespace Gen3Gui.Controls
{
    using HtmlToXamlConvert;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for HtmlFlowDocumentScrollViewer.xaml
    /// </summary>
    public partial class HtmlFlowDocumentScrollViewer : UserControl
    {
        /// <summary>
        /// The HTML dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HtmlFlowDocumentScrollViewer), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        /// <summary>
        /// The html xaml style propoerty.
        /// </summary>
        public static readonly DependencyProperty HtmlStyleProperty = DependencyProperty.Register("HtmlStyle", typeof(string), typeof(HtmlFlowDocumentScrollViewer), new FrameworkPropertyMetadata("FlowDocumentStyleInstruction", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHtmlStylePropertyChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlFlowDocumentScrollViewer"/> class.
        /// </summary>
        public HtmlFlowDocumentScrollViewer()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Html text.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the HtmlStyle.
        /// </summary>
        public string HtmlStyle
        {
            get
            {
                return (string)this.GetValue(HtmlStyleProperty);
            }

            set
            {
                this.SetValue(HtmlStyleProperty, value);
            }
        }

        /// <summary>
        /// Event that is fired when the dependency property changes.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">The event arguments.</param>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so d is the control instance whose property changed.
            HtmlFlowDocumentScrollViewer HtmlControl = (HtmlFlowDocumentScrollViewer)d;
            FlowDocumentScrollViewer Gen3FlowDocumentScrollViewer = HtmlControl.Gen3FlowDocumentScrollViewer;

            // If the inner viewer does not exist yet, for example before InitializeComponent has
            // run, the change is ignored.
            if (Gen3FlowDocumentScrollViewer == null)
            {
                return;
            }

            // A null value fails this test, so setting Text to null leaves the displayed document
            // unchanged.
            if (!(e.NewValue is string))
            {
                return;
            }

            string sHtml = e.NewValue as string;
            string sXaml = HtmlToXamlConverter.ConvertHtmlToXaml(sHtml, false);
            FlowDocument document = Gen3FlowDocumentScrollViewer.Document;
            if (document == null)
            {
                document = new FlowDocument();
            }

            // Every text change sets the style from this fixed resource key, replacing any style
            // applied earlier through HtmlStyle. FindResource throws if the key is missing.
            document.Style = (Style)Application.Current.FindResource("FlowDocumentStyleInstruction");
            // The XAML string is encoded as UTF-8 bytes because TextRange.Load reads from a
            // stream.
            using (MemoryStream ms = new MemoryStream(new UTF8Encoding().GetBytes(sXaml)))
            {
                // The range covers the whole document, so Load replaces all existing content
                // instead of appending to it.
                TextRange tr = new TextRange(document.ContentStart, document.ContentEnd);
                tr.Load(ms, DataFormats.Xaml);
            }

            Gen3FlowDocumentScrollViewer.Document = document;
        }

        /// <summary>
        /// Event that is fired when the dependency property changes.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">The event arguments.</param>
        private static void OnHtmlStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HtmlFlowDocumentScrollViewer HtmlControl = (HtmlFlowDocumentScrollViewer)d;
            FlowDocumentScrollViewer Gen3FlowDocumentScrollViewer = HtmlControl.Gen3FlowDocumentScrollViewer;

            if (Gen3FlowDocumentScrollViewer == null)
            {
                return;
            }

            if (!(e.NewValue is string))
            {
                return;
            }

            string sStyle = e.NewValue as string;

            FlowDocument document = Gen3FlowDocumentScrollViewer.Document;
            if (document == null)
            {
                document = new FlowDocument();
            }

            // The new value is used directly as a resource key, and FindResource throws if no
            // resource has that key.
            document.Style = (Style)Application.Current.FindResource(sStyle);

            Gen3FlowDocumentScrollViewer.Document = document;
        }
    }
}
