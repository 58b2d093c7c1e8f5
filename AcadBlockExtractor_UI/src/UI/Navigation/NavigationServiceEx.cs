/*
 * Wraps a WPF Frame for page navigation. If no frame is supplied, it creates one with the
 * navigation bar hidden on first use. It forwards the frame's Navigated and NavigationFailed
 * events as its own, and skips a navigation when the target is already shown.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace AcadBlockExtractor_UI.UI.Navigation
{
    public class NavigationServiceEx
    {
        private Frame _frame;

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Frame Frame
        {
            get
            {
                if (_frame == null)
                {
                    // Created on first access, including access through CanGoBack or Navigate, so
                    // this getter never returns null.
                    _frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
                    RegisterFrameEvents();
                }
                return _frame;
            }
            set
            {
                // Detaches from the old frame first. Assigning null leaves no frame, and the next
                // get creates a fresh one.
                UnregisterFrameEvents();
                _frame = value;
                RegisterFrameEvents();
            }
        }

        public bool CanGoBack => Frame.CanGoBack;
        public bool CanGoForward => Frame.CanGoForward;


        public void GoBack() => Frame.GoBack();
        public void GoForward() => Frame.GoForward();

        public bool Navigate(Uri sourcePageUri, Object extraData = null)
        {
            // Navigating to the source already shown returns false without navigating.
            if (Frame.CurrentSource != sourcePageUri)
            {
                return Frame.Navigate(sourcePageUri, extraData);
            };

            return false;
        }

        public bool Navigate(Type sourceType)
        {
            if (Frame.NavigationService?.Content?.GetType() != sourceType)
            {
                // The page comes from its public parameterless constructor through Activator, not
                // from the service provider, so each navigation builds a new page instance.
                return Frame.Navigate(Activator.CreateInstance(sourceType));
            }

            return false;
        }

        private void RegisterFrameEvents()
        {
            if (_frame != null)
            {
                _frame.Navigated += Frame_Navigated;
                _frame.NavigationFailed += Frame_NavigationFailed;
            }
        }

        private void UnregisterFrameEvents()
        {
            if (_frame != null)
            {
                _frame.Navigated -= Frame_Navigated;
                _frame.NavigationFailed -= Frame_NavigationFailed;
            };
        }

        private void Frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            NavigationFailed?.Invoke(sender, e);
        }

        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            Navigated?.Invoke(sender, e);
        }
    }
}
