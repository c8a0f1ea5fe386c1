using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

// leave this file in the namespace Gen3Gui, don't use the GuiClientControl namespace as other modules
// may reference this file with the Gen3Gui namespace and compiled dlls may not reference this assembly
namespace Gen3Gui
{
    public static class UiHelpers
    {
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The search starts at the parent, so current itself is never returned even when it is
            // a T. Returns null when no ancestor matches.
            current = VisualTreeHelper.GetParent(current);

            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }
        public static T FindChild<T>(this DependencyObject Obj)
        where T : DependencyObject
        {
            if (Obj == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(Obj); i++)
            {
                var child = VisualTreeHelper.GetChild(Obj, i);
                // The search is depth-first: each child is tested, then its whole subtree, before
                // the next sibling is tried. The object passed in is never tested itself.
                var result = (child as T) ?? FindChild<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        public static Grid FindTopLevelWindowGrid(Window TargetWindow)
        {
            // This returns the first Grid found in that depth-first order, and null if the
            // window's visual tree holds no Grid yet.
            return TargetWindow.FindChild<Grid>();
        }

        // convenience method for resolving the parent window of a screen. 
        // the return value may be null if the screen is a UserControl and is not a child of a window
        public static Window FindParentWindow(DependencyObject obj)
        {
            // obj itself is not tested, even when it is a Window. The loop ends at the first
            // Window ancestor, or at the root with a null result.
            DependencyObject parent = VisualTreeHelper.GetParent(obj); 
            Window parentWindow; 
            while(true)
            {
                parentWindow = parent as Window; 
                if (parentWindow != null || parent == null)
                {
                    break; 
                }
                parent = VisualTreeHelper.GetParent(parent); 
                if (parent == null)
                {
                    break; 
                }
            }
            return parentWindow; 
        }       
    }
}
