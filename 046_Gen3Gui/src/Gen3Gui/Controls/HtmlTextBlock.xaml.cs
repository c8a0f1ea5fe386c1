using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Gen3Gui.Controls
{
    /// <summary>
    /// Interaction logic for HtmlTextBlock.xaml
    /// </summary>
    public partial class HtmlTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(HtmlTextBlock),
                                        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnTextPropertyChanged));


        public HtmlTextBlock()
        {
            InitializeComponent();
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var htmlTextBlock = d as HtmlTextBlock;
            if (htmlTextBlock == null) return;

            var textBlock = htmlTextBlock.Gen3TextBlock;
            if (textBlock == null) return;

            // A null or non-string value returns early, leaving the current inlines displayed.
            if (!(e.NewValue is string)) return;
            var html = e.NewValue as string;

            InlineCollection inlines;

            try
            {
                var xaml = HtmlToXamlConvert.HtmlToXamlConverter.ConvertHtmlToXaml(html, false);
                // A first block that isn't a Paragraph gives null here, and the resulting
                // exception is caught below.
                inlines = (((Section)XamlReader.Parse(xaml)).Blocks.FirstBlock as Paragraph).Inlines;
            }
            catch (Exception)
            {
                //don't block the GUI because the HTML parse failed. The product HTML is hardcoded, and will have been correct in testing. As a case
                //where it can't parse because something someone else introduced, the GUI will continue to function.
                return;
            }

            //get Inlines from Section
            var inlinesArray = new Inline[inlines.Count];
            // Snapshot the inlines so the loop below doesn't enumerate the parsed collection while
            // adding its elements to another one.
            inlines.CopyTo(inlinesArray, 0);

            // Cleared only after a successful parse, so bad HTML keeps the previous text.
            textBlock.Inlines.Clear();
            foreach (var inline in inlinesArray) textBlock.Inlines.Add(inline);
        }


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
