namespace Gen3Gui.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Base for the application's windows. It records the time of the last touch and hides the
    /// cursor when the configuration asks for it.
    /// </summary>
    public class TalviToWindow : Window
    {
        protected GuiClientControl clientGuiControl; 
        // Time window was last interacted with
        public DateTime TimeOfLastInteraction { get; private set; }

        public TalviToWindow() 
        {
            clientGuiControl = GuiClientControl.Instance;

           TimeOfLastInteraction = DateTime.Now;
           // If the system configuration is not loaded yet, the cursor keeps its default.
           if ((GuiClientControl.SysConfig != null) && (GuiClientControl.SysConfig.InstrumentGuiInfo.ShowCursor == false))
           {
               this.Cursor = Cursors.None;
           }
        }

        // Helper function to find a parent window with a certain name.
        public TalviToWindow FindParentWindow(string WindowName)
        {
            // Walks up the owner chain. It returns null when there is no owner, or when it reaches
            // an owner that is not a TalviToWindow, before finding the name.
            Window Owner = this.Owner as Window;

            TalviToWindow windowFound = Owner as TalviToWindow;
            if (windowFound != null && windowFound.Name != WindowName)
            {
                // The Window we've found isn't the Window
                // we're looking for. Try its parent.
                windowFound = windowFound.FindParentWindow(WindowName);
            }

            return windowFound;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Track when any window on each page is touched. Necessary to have an approximation
            // to determine if a timeout should occur and if a touch event happens to be on a 
            // child window.

            TimeOfLastInteraction = DateTime.Now;

            // Preview events tunnel from the window down to the child, so a press on any control
            // inside this window updates the time before the control handles it.
            base.OnPreviewMouseDown(e);
        }
    }
}
