/*
 * Hides the mouse cursor on every derived window. FindParentWindow walks the Owner chain for a
 * name match, and returns null when the chain ends or an owner is not a TalviToWindow.
 */
using System.Windows;
using System.Windows.Input;

namespace UpdaterGui
{
    public class TalviToWindow : Window
    {
        public TalviToWindow()
        {
            Cursor = Cursors.None;
        }

        public TalviToWindow FindParentWindow(string WindowName)
        {
            var aWindow = Owner as TalviToWindow;

            if (aWindow != null)
            {
                if (aWindow.Name != WindowName)
                {
                    aWindow = aWindow.FindParentWindow(WindowName);
                }
            }

            return aWindow;
        }
    }
}
