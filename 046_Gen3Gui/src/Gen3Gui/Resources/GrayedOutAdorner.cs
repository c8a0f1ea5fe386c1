using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Gen3Gui.Resources
{
    /// <summary>
    /// Grays out the element it adorns (a window's content while a dialog or video runs over it).
    /// No file of the first commit holds it.
    /// </summary>
    public class GrayedOutAdorner : Adorner
    {
        /// <summary>
        /// Alpha 0x80 of 0xFF is about half opacity, so the content shows through dimmed. One brush
        /// is shared by all instances.
        /// </summary>
        private static readonly Brush Gray = new SolidColorBrush(Color.FromArgb(0x80, 0x40, 0x40, 0x40));

        public GrayedOutAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Keeps the overlay hit-testable.
            IsHitTestVisible = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Gray, null, new Rect(AdornedElement.RenderSize));
        }
    }
}
