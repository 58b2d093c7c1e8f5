using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AcadBlockExtractor_UI.UI.MVVM.Utilities
{
    public partial class GifPlayerViewModel : ObservableObject
    {
        /// <summary>
        /// The timer exists only when the resource held at least one frame; OnFrameTick relies on
        /// that, since it never runs otherwise.
        /// </summary>
        private DispatcherTimer _frameTimer;
        private List<BitmapSource> _frames;
        private int _currentFrameIndex;

        [ObservableProperty]
        private ImageSource animatedFrame;

        // Delay between frames and between animation loops
        private readonly TimeSpan _frameDelay = TimeSpan.FromMilliseconds(10);
        /// <summary>
        /// After the last frame the timer interval switches to this value once, so the final frame
        /// stays on screen for 500 ms before the loop restarts.
        /// </summary>
        private readonly TimeSpan _restartDelay = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// True while the timer is waiting out the restart pause; the next tick clears it and shows
        /// frame 0 again.
        /// </summary>
        private bool _isInDelay = false;

        public GifPlayerViewModel()
        {
            // If the resource name doesn't match an embedded resource, no frames load,
            // AnimatedFrame stays null and no timer starts.
            LoadGifFrames("AcadBlockExtractor_UI.Assets.Animations.align_to_ghost_grid.gif");
        }

        private void LoadGifFrames(string resourceName)
        {
            _frames = new List<BitmapSource>();
            _currentFrameIndex = 0;

            Assembly assembly = Assembly.GetExecutingAssembly();
            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                return;

            // Decode the GIF
            GifBitmapDecoder decoder = new GifBitmapDecoder(
                stream,
                BitmapCreateOptions.PreservePixelFormat,
                BitmapCacheOption.OnLoad
            );

            // Add each frame to the list
            foreach (var frame in decoder.Frames)
                _frames.Add(frame);

            // If at least one frame, set it immediately and start the Timer
            if (_frames.Count > 0)
            {
                AnimatedFrame = _frames[0];
                _frameTimer = new DispatcherTimer
                {
                    Interval = _frameDelay
                };
                _frameTimer.Tick += OnFrameTick;
                _frameTimer.Start();
            }
        }

        private void OnFrameTick(object sender, EventArgs e)
        {
            if (_isInDelay)
            {
                // We are in the "pause" between loops.
                _isInDelay = false;

                // Return to the normal frame rate
                _frameTimer.Interval = _frameDelay;

                // Move back to the first frame
                _currentFrameIndex = 0;
                AnimatedFrame = _frames[_currentFrameIndex];
            }
            else
            {
                // With 3 frames the index runs 1, 2, then 3, which equals Count and starts the
                // pause instead of showing a frame.
                _currentFrameIndex++;

                // If we reached the end, trigger a small pause
                if (_currentFrameIndex >= _frames.Count)
                {
                    _isInDelay = true;
                    _frameTimer.Interval = _restartDelay;
                    // We don't change AnimatedFrame yet; we just wait in the delay.
                    return;
                }

                // Otherwise, show the next frame
                AnimatedFrame = _frames[_currentFrameIndex];
            }
        }
    }
}
