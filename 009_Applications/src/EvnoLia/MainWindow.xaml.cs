/*
 * Sets up the main window's command layer. It declares static routed commands and binds most of
 * them to handlers on a MainController that is created with this window. It then attaches keyboard
 * shortcuts, and once the window has loaded it runs the designer menu item's command. Help
 * contents and About are handled here. Other content reaches the screen through SetView, which
 * writes into the view model held in DataContext.
 */
using System.Activities;
using System.Activities.Presentation.Model;
using System.Activities.Statements;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace EvnoLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Each command is static, so every window shares the same command objects and their
        /// gestures. A command only runs where a CommandBinding for it is found along the routed
        /// path, such as the ones this window adds.
        /// </summary>
        public static RoutedCommand FileNewCommand = new RoutedCommand();
        public static RoutedCommand FileOpenCommand = new RoutedCommand();
        public static RoutedCommand FileSaveCommand = new RoutedCommand();
        public static RoutedCommand FileSaveAsCommand = new RoutedCommand();
        public static RoutedCommand FileCloseCommand = new RoutedCommand();
        public static RoutedCommand FileCloseTabCommand = new RoutedCommand();
        public static RoutedCommand WorkflowRunCommand = new RoutedCommand();
        public static RoutedCommand WorkflowStopCommand = new RoutedCommand();
        public static RoutedCommand CreateNewPackageCommand = new RoutedCommand();
        public static RoutedCommand UpdateExistingPackageCommand = new RoutedCommand();
        public static RoutedCommand ViewDesignerCommand = new RoutedCommand();
        public static RoutedCommand ViewOutputCommand = new RoutedCommand();
        public static RoutedCommand ViewProgressCommand = new RoutedCommand();
        public static RoutedCommand ViewMetricsCommand = new RoutedCommand();
        public static RoutedCommand HelpContentsCommand = new RoutedCommand();
        public static RoutedCommand HelpAboutCommand = new RoutedCommand();
        public static RoutedCommand HelpDocsCommand = new RoutedCommand();

        /// <summary>
        /// InitializeComponent must run first so that named XAML elements and DataContext exist
        /// before the controller and bindings use this window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            var controller = new MainController(this);
            LinkMenuCommands(controller);
            LinkKeyGestures();

            // The designer command is deferred to Loaded, so it runs after construction, once the
            // window is part of a loaded tree.
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// This is a hard cast of DataContext. A DataContext of another type throws
        /// InvalidCastException, and an unset one makes SetView fail with a NullReferenceException.
        /// </summary>
        private MainWindowViewModel ViewModel { get { return (MainWindowViewModel)DataContext; } }


        /// <summary>
        /// The shortcuts are Ctrl+N new, Ctrl+O open, Ctrl+S save, Alt+F4 close, F5 run, Shift+F5
        /// stop and F1 help. They are added to the static commands, not to this window alone.
        /// </summary>
        private void LinkKeyGestures()
        {
            KeyGesture kg = new KeyGesture(Key.N, ModifierKeys.Control);
            MainWindow.FileNewCommand.InputGestures.Add(kg);
            kg = new KeyGesture(Key.O, ModifierKeys.Control);
            MainWindow.FileOpenCommand.InputGestures.Add(kg);
            kg= new KeyGesture(Key.S, ModifierKeys.Control);
            MainWindow.FileSaveCommand.InputGestures.Add(kg);
            kg= new KeyGesture(Key.F4, ModifierKeys.Alt);
            MainWindow.FileCloseCommand.InputGestures.Add(kg);
            // F5 and F1 can be used without a modifier because WPF allows function keys as bare
            // KeyGestures.
            kg= new KeyGesture(Key.F5);
            MainWindow.WorkflowRunCommand.InputGestures.Add(kg);
            kg= new KeyGesture(Key.F5, System.Windows.Input.ModifierKeys.Shift);
            MainWindow.WorkflowStopCommand.InputGestures.Add(kg);
            kg= new KeyGesture(Key.F1);
            MainWindow.HelpContentsCommand.InputGestures.Add(kg);
        }


        /// <summary>
        /// Only Run and Stop have CanExecute handlers, so only those two can be disabled. The other
        /// bindings have an Executed handler and no CanExecute handler, so WPF reports them as
        /// always enabled.
        /// </summary>
        private void LinkMenuCommands(MainController controller)
        {
            CommandBindings.Add(new CommandBinding(FileNewCommand, controller.FileNew_Executed));
            CommandBindings.Add(new CommandBinding(FileOpenCommand, controller.FileOpen_Executed));
            CommandBindings.Add(new CommandBinding(FileSaveCommand, controller.FileSave_Executed));
            CommandBindings.Add(new CommandBinding(FileSaveAsCommand, controller.FileSaveAs_Executed));
            CommandBindings.Add(new CommandBinding(FileCloseCommand, controller.FileClose_Executed));
            CommandBindings.Add(new CommandBinding(FileCloseTabCommand, controller.FileCloseTab_Executed));
            CommandBindings.Add(new CommandBinding(WorkflowRunCommand, controller.WorkflowRun_Executed, controller.WorkflowRun_CanExecute));
            CommandBindings.Add(new CommandBinding(WorkflowStopCommand, controller.WorkflowStop_Executed, controller.WorkflowStop_CanExecute));
            CommandBindings.Add(new CommandBinding(CreateNewPackageCommand, controller.CreateNewPackage_Executed));
            CommandBindings.Add(new CommandBinding(UpdateExistingPackageCommand, controller.UpdateExistingPackage_Executed));
            CommandBindings.Add(new CommandBinding(ViewDesignerCommand, controller.ViewDesigner_Executed));
            CommandBindings.Add(new CommandBinding(ViewOutputCommand, controller.ViewOutput_Executed));
            CommandBindings.Add(new CommandBinding(ViewProgressCommand, controller.ViewProgress_Executed));
            CommandBindings.Add(new CommandBinding(HelpContentsCommand, HelpContents_Executed));
            CommandBindings.Add(new CommandBinding(HelpDocsCommand, controller.HelpDocs_Executed));
            CommandBindings.Add(new CommandBinding(HelpAboutCommand, HelpAbout_Executed));
        }

        /// <summary>
        /// Replaces the view model's content view with the given element.
        /// </summary>
        public void SetView(FrameworkElement element)
        {
            ViewModel.ContentControlView = element;
        }



        /// <summary>
        /// Executes whatever command the mnuDesigner menu item carries, with a null parameter.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mnuDesigner.Command.Execute(null);
        }

        private void HelpContents_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Process.Start with a bare file name opens it through its shell file association,
            // resolved against the current working directory. A missing file or a missing
            // association throws, and that exception is not caught here.
            Process.Start("EvnoLiaDocs.chm");
        }

        private void HelpAbout_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ShowDialog is modal and blocks this handler until the About window closes.
            var about = new About();
            about.ShowDialog();
        }
    }
}
