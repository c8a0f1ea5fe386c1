/*
 * Plays a video from the configured media folder in an overlay window over a grayed-out parent.
 * The two-argument constructor builds the file path, creates two one-second timers and adds a gray
 * adorner to the parent's top-level grid. On Loaded, the window is placed off-screen and the file
 * is checked. A missing file closes the window; an existing one is opened in a MediaPlayer, and
 * once opened the video is painted as the grid background and the window animates in. The
 * play/pause button toggles playback through PlayVideo. While playing the button is hidden, and a
 * click on the window shows it again until the auto-hide timer hides it. Closing is cancelled once
 * so the window can animate out and the adorner is removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TalviTo.Gen3.Core;

namespace Gen3Gui.Windows
{
	public partial class VideoWindow : TalviToWindow
	{
		#region Enum
		/// <summary>
		/// The names are turned into strings with ToString and used as the template part name and
		/// application resource keys for the button image.
		/// </summary>
		private enum VideoControlNames
		{
			VideoPlay,
			VideoPause,
			VideoButtonImage
		}
		#endregion

		#region Constants
		/// <summary>
		/// Counted in one-second auto-hide ticks. The counter goes 0→1→2→3 on the first three ticks
		/// and the button hides on the fourth, about four seconds after it was shown.
		/// </summary>
		private int m_AutoHideLimit = 3;
		#endregion

		#region Members
		private Window m_Parent;
		private Adorner m_GrayAdorner;
		private MediaPlayer m_Player;
		/// <summary>
		/// True while the play/pause button is shown. MouseDown returns early when it is already
		/// true.
		/// </summary>
		private bool m_IsVisible;
		/// <summary>
		/// Starts true, so the first button click starts playback.
		/// </summary>
		private bool m_IsPaused;
		private string m_MediaFile;
		private string m_ImageSrc;
		private DispatcherTimer m_DispatcherTimer;
		private DispatcherTimer m_AutoHideTimer;
		private int m_AutoHideCounter;
		#endregion

		#region Constructors
		public VideoWindow()
		{
			InitializeComponent();
		}

		public VideoWindow(Window parent, string mediaFile)
		{
			InitializeComponent();

			m_Parent = parent;
			m_IsPaused = true;
			m_IsVisible = true;

			// The media folder and file name are joined with a single backslash.
			m_MediaFile = string.Format("{0}\\{1}", GuiClientControl.SysConfig.FolderInfo.MediaFolder, mediaFile);

			InitializeTimers();
			AddAdornerToParent();
		}
		#endregion

		#region Private Methods
		private void InitializeTimers()
		{
			m_DispatcherTimer = new DispatcherTimer();
			m_DispatcherTimer.Tick += DispatcherTimer_Tick;
			// TimeSpan(days, hours, minutes, seconds), so both timers tick once per second.
			m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);

			m_AutoHideTimer = new DispatcherTimer();
			m_AutoHideTimer.Tick += AutoHideTimer_Tick;
			m_AutoHideTimer.Interval = new TimeSpan(0, 0, 0, 1);
		}

		/// <summary>
		/// The adorner is created only once and reused. It is made non-focusable so it cannot take
		/// keyboard focus from the video window.
		/// </summary>
		private void AddAdornerToParent()
		{
			Grid g = UiHelpers.FindTopLevelWindowGrid(m_Parent);
			if (null == m_GrayAdorner)
			{
				m_GrayAdorner = new Resources.GrayedOutAdorner(g);
			}

			m_GrayAdorner.Focusable = false;

			AdornerLayer aLayer;
			aLayer = AdornerLayer.GetAdornerLayer(g);
			aLayer.Add(m_GrayAdorner);
		}

		/// <summary>
		/// Clearing the field makes a second call do nothing.
		/// </summary>
		private void RemoveAdornerFromParent()
		{
			if(null != m_GrayAdorner)
			{
				Grid g = UiHelpers.FindTopLevelWindowGrid(m_Parent);
				AdornerLayer aLayer;
				aLayer = AdornerLayer.GetAdornerLayer(g);
				aLayer.Remove(m_GrayAdorner);
				m_GrayAdorner = null;
			}
		}

        private void InitializeMedia(string videoPath)
        {
            m_Player = new MediaPlayer();
            m_Player.ScrubbingEnabled = true;
            m_Player.MediaOpened += player_MediaOpened;
            m_Player.MediaEnded += m_Player_MediaEnded;
            // UriKind.Absolute makes the Uri constructor throw UriFormatException if the media
            // folder does not give a full path.
            m_Player.Open(new Uri(videoPath, UriKind.Absolute));
        }

		private void DrawMedia()
		{
			VideoDrawing myVideoDrawing = new VideoDrawing();
            myVideoDrawing.Rect = new Rect(0, 0, VideoGrid.Width, VideoGrid.Height);
			myVideoDrawing.Player = m_Player;

			DrawingBrush myBrush = new DrawingBrush(myVideoDrawing);

			VideoGrid.Background = myBrush;
		}

		/// <summary>
		/// true resumes playback and starts the position timer. false pauses, stops both timers,
		/// shows the button and switches its image to the play icon.
		/// </summary>
		private void PlayVideo(bool play)
		{
			if(play)
			{
				// When playback already reached the natural duration, the position is rewound to
				// zero so Play starts from the beginning.
				if (m_Player.Position == m_Player.NaturalDuration)
				{
					m_Player.Position = new TimeSpan(0, 0, 0);
				}
				m_IsPaused = false;
				m_Player.Play();
				m_DispatcherTimer.Start();
				AnimateWindow.AnimateButton(PlayPauseButton, 1000, false);
				m_IsVisible = false;
			}
			else
			{
				m_IsPaused = true;
				m_IsVisible = true;
				m_Player.Pause();
				m_DispatcherTimer.Stop();
				// The auto-hide timer is stopped as well, so the button cannot hide while playback
				// is paused.
				m_AutoHideTimer.Stop();

				// Get Template of the button so can update content
				Image img = (Image)this.PlayPauseButton.Template.FindName(VideoWindow.VideoControlNames.VideoButtonImage.ToString(), PlayPauseButton);
				m_ImageSrc = VideoWindow.VideoControlNames.VideoPlay.ToString();
				img.Source = (BitmapImage)Application.Current.FindResource(m_ImageSrc);
			}
		}

		#endregion

		#region Private Event Handlers
		private void DispatcherTimer_Tick(object sender, EventArgs e)
		{
			GuiClientControl.GetTotalElapsedTime2(m_Player.Position);
		}

		/// <summary>
		/// Counts ticks while the button is visible during playback. At the limit it hides the
		/// button, resets the counter and stops itself.
		/// </summary>
		private void AutoHideTimer_Tick(object sender, EventArgs e)
		{
			if (m_AutoHideCounter >= m_AutoHideLimit)
			{
				AnimateWindow.AnimateButton(PlayPauseButton, 1000, false);
				m_IsVisible = false;
				m_AutoHideCounter = 0;
				m_AutoHideTimer.Stop();
			}
			else
			{
				m_AutoHideCounter++;
			}
		}
		#endregion

		#region Player Event Handlers
		/// <summary>
		/// Drawing and the entrance animation wait for this event, so a file that never opens
		/// leaves the window unshown.
		/// </summary>
		private void player_MediaOpened(object sender, EventArgs e)
		{
			DrawMedia();
			AnimateWindow.AnimateScreen(this, true);
        }

        /// <summary>
        /// Shows the button with the play icon and marks the player paused. The next click then
        /// goes through PlayVideo(true), which rewinds from the end.
        /// </summary>
        private void m_Player_MediaEnded(object sender, EventArgs e)
        {
            m_ImageSrc = VideoWindow.VideoControlNames.VideoPlay.ToString();
            Image img = (Image)this.PlayPauseButton.Template.FindName(VideoWindow.VideoControlNames.VideoButtonImage.ToString(), PlayPauseButton);
            img.Source = (BitmapImage)Application.Current.FindResource(m_ImageSrc);

            AnimateWindow.AnimateButton(PlayPauseButton, 1000, true);
            m_IsVisible = true;
            m_IsPaused = true;
        }
		#endregion

		#region TalviTo Event Handlers
		#endregion

		#region WPF Event Handlers
		private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
		{
			// m_IsPaused true means play, false means pause.
			PlayVideo(m_IsPaused);
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			m_DispatcherTimer.Stop();
			m_Player.Stop();
			// Close raises Closing, which is cancelled the first time so the window can animate
			// out.
			Close();
		}

		/// <summary>
		/// Only acts while the button is hidden during playback. It shows the pause icon and starts
		/// the auto-hide count.
		/// </summary>
		private void MediaWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (m_IsVisible)
			{
				return;
			}

			// Get Template of the button so can update content
			Image img = (Image)this.PlayPauseButton.Template.FindName(VideoWindow.VideoControlNames.VideoButtonImage.ToString(), PlayPauseButton);
			m_ImageSrc = VideoWindow.VideoControlNames.VideoPause.ToString();
			img.Source = (BitmapImage)Application.Current.FindResource(m_ImageSrc);

			AnimateWindow.AnimateButton(PlayPauseButton, 1000, true);
			m_IsVisible = true;
			m_AutoHideTimer.Start();
		}

		private void MediaWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The handler is unsubscribed before cancelling, so a later Close call is not
			// cancelled again.
			Closing -= MediaWindow_Closing;
			e.Cancel = true;
			AnimateWindow.AnimateScreen(this, false);
			RemoveAdornerFromParent();
		}

		private void MediaWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// The window starts off-screen to the left by the animation offset, ready to slide in
			// once the media opens.
			Left = -AnimateWindow.GetPosition();

            if (System.IO.File.Exists(m_MediaFile))
            {
                InitializeMedia(m_MediaFile);
            }
            else
            {
                clientGuiControl.Log.LogMessage(MessageType.Error, "Video does not exist.");
                // Closing the window runs the Closing handler, which removes the gray adorner from
                // the parent.
                Close();
            }
		}
		#endregion

	}
}
