/*
 * Static helpers that show and hide windows, grids and buttons in WPF, mostly by animating
 * position or opacity. Screen moves read shared static state: Configuration gives the on/off
 * switch, duration, acceleration, direction and target property, and Position gives the distance,
 * which defaults to the primary screen width. GetPosition and GetTargetProperty turn that state
 * into an offset and a Left or Top property for each window animation. Configuration must be
 * assigned before the animations run: most public entry points return early while it is null.
 */
using TalviTo.Gen3.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Gen3Gui.Windows
{
    public class AnimateWindow
    {
        public static AnimateScreen Configuration = null;

        public static double Position = SystemParameters.PrimaryScreenWidth;

        /// <summary>
        /// Slides the grid horizontally through its TranslateTransform; the hidden offset is the
        /// grid width plus 60, so a 300-wide grid rests 360 to the side. A hidden grid is made
        /// visible before sliding in, but a grid that slides out is not collapsed.
        /// </summary>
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

            var hide = grid.Width + 60;

            if (show)
            {
                if (!grid.IsVisible)
                {
                    grid.Visibility = Visibility.Visible;
                }

                Animate(grid, 0, hide);
            }
            else
            {
                Animate(grid, hide, 0);
            }
        }

        /// <summary>
        /// The Show is queued at ApplicationIdle, so Activate and Topmost are applied before a
        /// hidden window is actually shown.
        /// </summary>
        public static void TopMost(Window window, bool topMost = true)
        {
            if (window == null)
            {
                return;
            }

            if (!window.IsVisible)
            {
                ShowScreenSimpleAsync(window);
            }

            window.Activate();
            window.Topmost = topMost;
        }

        /// <summary>
        /// A window that is not yet visible is shown in place without animating. Otherwise, when
        /// animation is on, it slides from minus GetPosition to 0 on the Left or Top property.
        /// </summary>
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

            if (!window.IsVisible)
            {
                ShowScreenSimpleAsync(window);
                return;
            }

            if (Configuration.IsEnabled)
            {
                Animate(window, 0, -GetPosition());
            }
            else
            {
                ShowScreenSimpleAsync(window);
            }
        }

        /// <summary>
        /// With animation on, the window only moves off to GetPosition and is not hidden.
        /// </summary>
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
                Animate(window, GetPosition(), 0);
            }
            else
            {
                HideScreenSimpleAsync(window);
            }
        }

        private static void HideScreenSimpleAsync(Window window)
        {
            window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                window.Hide();
            }));
        }

        private static void ShowScreenSimpleAsync(Window window)
        {
            window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                window.Show();
            }));
        }

        /// <summary>
        /// Moves the window between the off-screen offset and the centre, (GetPosition - width) /
        /// 2: with 1920 and an 800-wide window, that is 560. Hiding closes the window when the
        /// animation completes. Configuration is read without a null check.
        /// </summary>
        public static void AnimateScreen(Window window, bool show)
        {
            if (!show)
            {
                var story = new DoubleAnimation()
                {
                    To = GetPosition(),
                    From = (GetPosition() - window.Width) / 2,
                    Duration = TimeSpan.FromMilliseconds(Configuration.Duration),
                    AccelerationRatio = Configuration.AccelerationRatio
                };
                story.Completed += (s, _) => window.Close();
                
                window.BeginAnimation(GetTargetProperty(), story);
            }
            else
            {
                var story = new DoubleAnimation()
                {
                    To = (GetPosition() - window.Width) / 2,
                    From = -GetPosition(),
                    Duration = TimeSpan.FromMilliseconds(Configuration.Duration),
                    AccelerationRatio = Configuration.AccelerationRatio
                };

                window.BeginAnimation(GetTargetProperty(), story);
            }
        }

        /// <summary>
        /// Setting Opacity to 0 before the fade-in makes it start from 0, because the animation has
        /// only a To value.
        /// </summary>
        public static void AnimateButton(Button btn, double duration, bool show)
        {     
            if (!show)
            {
                var story = new DoubleAnimation(0, TimeSpan.FromMilliseconds(duration));
                btn.BeginAnimation(Button.OpacityProperty, story);
                btn.Opacity = 0;
            }
            else
            {
                var story = new DoubleAnimation(1, TimeSpan.FromMilliseconds(duration));
                btn.Opacity = 0;
                btn.BeginAnimation(Button.OpacityProperty, story);
            }

            btn.IsEnabled = show;
        }

        /// <summary>
        /// The to and from arguments are in that order, so callers pass the destination first.
        /// </summary>
        private static async void Animate(Window window, double to, double from)
        {
            var stb = new Storyboard();
            var animation = new DoubleAnimation
            {
                To = to,
                From = from,
                Duration = TimeSpan.FromMilliseconds(Configuration.Duration),
                AccelerationRatio = Configuration.AccelerationRatio
            };

            Storyboard.SetTarget(animation, window);
            Storyboard.SetTargetProperty(animation, new PropertyPath(GetTargetProperty().ToString()));

            stb.Children.Add(animation);

            await stb.BeginAsync();
        }

        private static async void Animate(Grid grid, double to, double from)
        {
            var stb = new Storyboard();
            var animation = new DoubleAnimation
            {
                To = to,
                From = from,
                Duration = TimeSpan.FromMilliseconds(Configuration.Duration),
                AccelerationRatio = Configuration.AccelerationRatio
            };

            Storyboard.SetTarget(animation, grid);
            // The property path requires the grid's RenderTransform to be a TranslateTransform.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(RenderTransform).(TranslateTransform.X)"));

            stb.Children.Add(animation);

            await stb.BeginAsync();
        }

        /// <summary>
        /// A Direction of -1 with a 1920 width gives -1920, so the sign chooses the side the window
        /// moves to.
        /// </summary>
        public static double GetPosition()
        {
            if (Configuration == null)
            {
                return Position;
            }

            return Configuration.Direction * Position;
        }

        /// <summary>
        /// Any TargetProperty other than exactly "Left" or "Top" falls back to Left.
        /// </summary>
        public static DependencyProperty GetTargetProperty()
        {
            var property = Window.LeftProperty;

            if (Configuration == null)
            {
                return property;
            }

            if (Configuration.TargetProperty == "Left")
                return Window.LeftProperty;
            if (Configuration.TargetProperty == "Top")
                return Window.TopProperty;

            return Window.LeftProperty;
        }
    }
}
