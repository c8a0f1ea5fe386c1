using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace ApiTestHarness
{
    /// <summary>
    /// The piece of MainWindow that the XAML compiler would have generated beside MainWindow.g.cs (Connect):
    /// it loads the window's view and hands each control, by the connection id in its Uid, to Connect.
    /// </summary>
    public partial class MainWindow
    {
        private bool _contentLoaded;

        /// <summary>
        /// Runs once; later calls return at once. The window itself is connected with id 1 before
        /// any control from the loaded view.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            Title = "API Test Harness";
            Width = 1280;
            Height = 960;
            using (var view = typeof(MainWindow).Assembly.GetManifestResourceStream("ApiTestHarness.MainWindowView.xaml"))
            {
                Content = XamlReader.Load(view);
            }
            IComponentConnector connector = this;
            connector.Connect(1, this);
            Connect((DependencyObject)Content, connector);
        }

        private static void Connect(DependencyObject element, IComponentConnector connector)
        {
            int connectionId;
            var uiElement = element as UIElement;
            // Elements whose Uid is not a number are not connected, but their children are still
            // walked.
            if (uiElement != null && int.TryParse(uiElement.Uid, out connectionId))
            {
                connector.Connect(connectionId, element);
            }
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                Connect(child, connector);
            }
        }
    }
}
