using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvnoLia.Views
{
  /// <summary>
  /// Interaction logic for OutputView.xaml
  /// </summary>
  public partial class OutputView : UserControl
  {
    public OutputView()
    {
      InitializeComponent();
    }

    public FlowDocumentReader FlowReader
    {
      // Exposed so other code can fill the document that ResetState installs.
      get { return this.flowOutput; }
    }

    /// <summary>
    ///   Reset the state of the output view to default. This method clears out any generated documents
    ///   and sets up the flow  controls to their required defaults.
    /// </summary>
    public void ResetState()
    {
      // Create a new document for the Flow Document Reader.
      FlowDocument flow = new FlowDocument();

      // Set the default font for the document. This will be the default font if a font is not
      //   specified in the document itself.
      flow.FontFamily = new FontFamily("Arial");
      // WPF font sizes are in device-independent pixels (1/96 inch), so 12 here equals 9 points.
      flow.FontSize = 12;

      // Set the ideal width of a flow page. This must be slightly greater than
      //   the sum of column widths, padding, borders, and margins.
      flow.ColumnWidth = 400;

      // Set the document to be viewed. This clears the reader.
      this.FlowReader.Document = flow;

      // Change viewing mode to two pages (up to 2 pages at once).
      // Other options include Page (single page) and 
      //  scroll (which shows a continuous flow document).  
      this.FlowReader.ViewingMode = FlowDocumentReaderViewingMode.TwoPage;
    }
  }
}
