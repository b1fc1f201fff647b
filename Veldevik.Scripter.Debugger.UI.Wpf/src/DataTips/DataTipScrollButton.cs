/*
 * Turns hovering into repeated scrolling of a data tip. When the mouse enters, a 200 ms starter
 * timer runs; when it fires, it stops itself and starts a 20 ms timer that calls DataTip.Scroll
 * with the Up direction on each tick. When the mouse leaves, both timers stop. Both timers are
 * created on first use, and DataTip must be set before a hover lasts 200 ms.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    [DesignerCategory("Code")]
    internal class DataTipScrollButton : Control
    {
        /// <summary>
        /// Scroll direction passed to IDataTipInternal.Scroll: true scrolls up, false (the default)
        /// scrolls down.
        /// </summary>
        public static readonly DependencyProperty UpProperty =
            DependencyProperty.Register("Up", typeof(bool), typeof(DataTipScrollButton), new PropertyMetadata(false));

        private DispatcherTimer scrollingTimer;
        private DispatcherTimer scrollingStarterTimer;

        public bool Up
        {
            get
            {
                return (bool)GetValue(UpProperty);
            }

            set
            {
                SetValue(UpProperty, value);
            }
        }

        public IDataTipInternal DataTip { get; set; }

        private DispatcherTimer ScrollingTimer
        {
            get
            {
                if (scrollingTimer == null)
                {
                    scrollingTimer = new DispatcherTimer();
                    // About 50 scroll steps per second while the hover lasts.
                    scrollingTimer.Interval = System.TimeSpan.FromMilliseconds(20);
                    scrollingTimer.Tick += delegate
                    {
                        DataTip.Scroll(Up);
                    };
                }

                return scrollingTimer;
            }
        }

        private DispatcherTimer ScrollingStarterTimer
        {
            get
            {
                if (scrollingStarterTimer == null)
                {
                    scrollingStarterTimer = new DispatcherTimer();
                    // Delay before scrolling starts, so that moving the mouse briefly across the
                    // button does not scroll.
                    scrollingStarterTimer.Interval = System.TimeSpan.FromMilliseconds(200);
                    scrollingStarterTimer.Tick += delegate
                    {
                        scrollingStarterTimer.Stop();
                        ScrollingTimer.Start();
                    };
                }

                return scrollingStarterTimer;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // If a timer is already running, the hover is already being handled; this stops the
            // start delay from resetting.
            if (ScrollingStarterTimer.IsEnabled || ScrollingTimer.IsEnabled)
                return;

            ScrollingStarterTimer.Start();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            ScrollingStarterTimer.Stop();
            ScrollingTimer.Stop();
        }
    }
}
