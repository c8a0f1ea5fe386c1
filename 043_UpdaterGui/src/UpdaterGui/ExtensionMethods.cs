/*
 * Forces a WPF element to repaint on demand by synchronously pumping its dispatcher at Render
 * priority with an empty delegate.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace UpdaterGui
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate() { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
