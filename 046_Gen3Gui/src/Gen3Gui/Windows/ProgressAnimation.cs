namespace Gen3Gui.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// The busy indicator the windows show while the instrument works: a ring of dots turning while visible.
    /// </summary>
    public class ProgressAnimation : UserControl
    {
        private readonly RotateTransform m_Rotation = new RotateTransform();

        public ProgressAnimation()
        {
            Canvas canvas = new Canvas { Width = 60, Height = 60, RenderTransform = m_Rotation, RenderTransformOrigin = new Point(0.5, 0.5) };
            for (int i = 0; i < 8; i++)
            {
                double angle = i * Math.PI / 4;
                Ellipse dot = new Ellipse { Width = 10, Height = 10, Fill = Brushes.SteelBlue, Opacity = 0.3 + 0.7 * i / 7 };
                Canvas.SetLeft(dot, 25 + 22 * Math.Cos(angle));
                Canvas.SetTop(dot, 25 + 22 * Math.Sin(angle));
                canvas.Children.Add(dot);
            }
            Content = canvas;
            IsVisibleChanged += (s, e) => Spin((bool)e.NewValue);
        }

        private void Spin(bool on)
        {
            DoubleAnimation turn = on ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever } : null;
            m_Rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
    }
}
