/*
 * Slides windows and grids on or off screen with one-shot storyboards. Duration, acceleration,
 * direction and target property come from the shared AnimateScreen configuration. Windows move
 * along Left or Top by one primary-screen width, and grids move along their TranslateTransform X
 * offset. Animations run as fire-and-forget async calls, so each public method returns at once and
 * does nothing when the configuration is null.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TalviTo.Updater.Core.Configuration;

namespace UpdaterGui
{
    public class AnimateWindow
    {
        /// <summary>
        /// Captured once when the class is first used; assigning a different AnimateScreen to
        /// UpdaterConfig.Instance later is not seen here.
        /// </summary>
        public static AnimateScreen Configuration = UpdaterConfig.Instance.AnimateScreen;

        /// <summary>
        /// Also captured once, so later screen-size changes are not reflected.
        /// </summary>
        public static double Position = SystemParameters.PrimaryScreenWidth;

        public static void ShowGrid(Grid grid, bool show)
        {
            if (Configuration == null)
            {
                return;
            }
            if (grid == null)
            {
                return;
            }
            // The grid's RenderTransform must be a TranslateTransform for the path to resolve. The
            // off-screen offset is the width plus 60; a 300-wide grid slides between X = 360 and X
            // = 0.
            double from = grid.Width + 60;
            if (show)
            {
                if (!grid.IsVisible)
                {
                    grid.Visibility = Visibility.Visible;
                }
                Animate(grid, 0d, from);
                return;
            }

            Animate(grid, from, 0d);
        }

        public static void ShowScreen(Window window)
        {
            if (Configuration == null)
            {
                return;
            }
            if (window == null)
            {
                return;
            }
            // A window that is not yet visible is shown directly, with no animation, even when
            // animation is enabled.
            if (!window.IsVisible)
            {
                window.Show();
            }
            else
            {
                if (Configuration.IsEnabled)
                {
                    // The arguments are (to, from), so the window slides from the negated distance
                    // back to 0.
                    Animate(window, 0, -GetPosition());
                }
                else
                {
                    window.Show();
                }
            }
        }

        public static void HideScreen(Window window)
        {
            if (Configuration == null)
            {
                return;
            }
            if (window == null)
            {
                return;
            }
            if (Configuration.IsEnabled)
            {
                // The window slides away but Hide is never called, so it stays open off screen.
                // With Direction 1 and a 1920-wide screen, Left runs from 0 to 1920.
                Animate(window, GetPosition(), 0);
            }
            else
            {
                window.Hide();
            }
        }

        /// <summary>
        /// Callers cannot await this or observe its completion or its exceptions.
        /// </summary>
        private static async void Animate(Window window, double to, double from)
        {
            var storyboard = new Storyboard();
            var doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = to;
            doubleAnimation.From = from;
            doubleAnimation.Duration = new Duration(System.TimeSpan.FromMilliseconds(Configuration.Duration));
            doubleAnimation.AccelerationRatio = Configuration.AccelerationRatio;
            Storyboard.SetTarget(doubleAnimation, window);
            // DependencyProperty.ToString yields the property name, so the path becomes "Left" or
            // "Top".
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(GetTargetProperty().ToString()));
            storyboard.Children.Add(doubleAnimation);
            await storyboard.BeginAsync();
        }

        private static async void Animate(Grid grid, double to, double from)
        {
            var storyboard = new Storyboard();
            var doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = to;
            doubleAnimation.From = from;
            doubleAnimation.Duration = new Duration(System.TimeSpan.FromMilliseconds(Configuration.Duration));
            doubleAnimation.AccelerationRatio = Configuration.AccelerationRatio;
            Storyboard.SetTarget(doubleAnimation, grid);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(RenderTransform).(TranslateTransform.X)"));
            storyboard.Children.Add(doubleAnimation);
            Task t = storyboard.BeginAsync();
            await t;
        }

        private static double GetPosition()
        {
            if (Configuration == null)
            {
                return Position;
            }
            // Gives the signed slide distance; for example, -1 × 1920 gives -1920.
            return Configuration.Direction * Position;
        }

        private static DependencyProperty GetTargetProperty()
        {
            var defaultProperty = Window.LeftProperty;
            if (Configuration == null)
            {
                return defaultProperty;
            }
            // Only exact "Left" and "Top" are matched; anything else, including null, falls back
            // to Left.
            if (Configuration.TargetProperty == "Left")
            {
                return Window.LeftProperty;
            }

            if (Configuration.TargetProperty == "Top")
            {
                return Window.TopProperty;
            }

            return Window.LeftProperty;
        }
    }
}
