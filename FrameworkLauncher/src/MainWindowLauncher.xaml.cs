/*
 * Shows a countdown window and then starts an executable found in the launcher's own folder. The
 * constructor stores the name and wait. On Loaded, the full path is resolved and a 50 ms
 * DispatcherTimer is started. Each tick updates the progress bar and status text from elapsed
 * clock time, and when time runs out the window closes with a launch flag set. The Closed handler
 * starts the process only when that flag is true, so Cancel, which clears the flag, closes the
 * window without launching.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace FrameworkLauncher
{
    /// <summary>
    /// Interaction logic for MainWindowLauncher.xaml
    /// </summary>
    public partial class MainWindowLauncher : Window
    {
        private int _waitMs = -1;
        private string _exeFileName = string.Empty;
        private string _startExePath = string.Empty;

        public MainWindowLauncher(string exeFile, int waitMs)
        {
            InitializeComponent();
            _waitMs = waitMs;
            _exeFileName = exeFile;
            SetupDialog();
        }

        private void SetupDialog()
        {
        }

        private DispatcherTimer _timer;
        private long _startWait = -1;
        private TimeSpan _maxWaitSpan;
        private double _timeLeft = -1;
        /// <summary>
        /// Read by MainWindow_Closed. It is set true only by a zero wait or by the countdown
        /// finishing.
        /// </summary>
        private bool _flagLaunch = false;

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_exeFileName))
                {
                    _exeFileName = "OpenAnalyzerX.exe";
                }
                if (string.IsNullOrWhiteSpace(_exeFileName)) Close();
                if (!_exeFileName.Trim().ToLower().EndsWith(".exe")) Close();
                // The executable is looked up beside this assembly, not in the working directory
                // or on PATH.
                string _targetFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string _targetPath = System.IO.Path.Combine(_targetFolder, _exeFileName);
                if (!File.Exists(_targetPath)) Close();
                _startExePath = _targetPath;
                // A zero wait fills the bar and closes with the launch flag set, so the Closed
                // handler starts the program at once.
                if (_waitMs<=0)
                {
                    progBar.Value = progBar.Maximum;
                    _flagLaunch = true;
                    Close();
                }
                this.Activate();
                // Setting Topmost true and then false brings the window to the front without
                // keeping it above other windows.
                Topmost = true;
                Topmost = false;
                Focus();
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(50);
                _timer.Tick += Timer_Tick;
                _maxWaitSpan = TimeSpan.FromMilliseconds(_waitMs);
                _timeLeft = _maxWaitSpan.TotalSeconds;
                txtStatus.Text = string.Format("Countdown: {0} s", _timeLeft);
                // Ticks from this start time drive all progress, so a late timer tick never
                // stretches the countdown.
                _startWait = DateTime.Now.Ticks;
                _timer.IsEnabled = true;
                _timer.Start();
            }
            catch
            {
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                TimeSpan _timePassed = TimeSpan.FromTicks(DateTime.Now.Ticks - _startWait);
                // Gives the elapsed share as a whole-number percentage, capped at the bar's
                // Maximum. For example, 2.5 s of a 5 s wait gives 50.
                double _valueNew = Math.Round(_timePassed.TotalSeconds / _maxWaitSpan.TotalSeconds * 100, 0, MidpointRounding.AwayFromZero);
                if (_valueNew > progBar.Maximum) _valueNew = progBar.Maximum;
                progBar.Value = _valueNew; 
                double _sLeft = Math.Round(_maxWaitSpan.TotalSeconds - _timePassed.TotalSeconds, 1, MidpointRounding.AwayFromZero);
                // The text refreshes only when the remaining time differs from the shown value by
                // at least one second. With 5 shown, a remaining 4.0 triggers an update, so the
                // label changes about once per second.
                if(Math.Abs(_sLeft - _timeLeft) >= 1)
                {
                    _timeLeft = _sLeft;
                    txtStatus.Text = string.Format("Countdown: {0} s", _timeLeft);
                }
                if (_timePassed.TotalSeconds >= _maxWaitSpan.TotalSeconds)
                {
                    _timer.Stop();
                    _timer.IsEnabled=false;
                    _flagLaunch = true;
                    Close();
                }
            }
            catch
            {
                // Any error during a tick stops the timer and closes the window without setting
                // the flag, so nothing is launched.
                _timer.Stop();
                _timer.IsEnabled = false;
                Close();
            }
        }

        private void Do_Launch()
        {
            try
            {
                // Start failures are swallowed, and the started process is neither kept nor waited
                // on.
                System.Diagnostics.ProcessStartInfo _info = new System.Diagnostics.ProcessStartInfo(_startExePath);
                _info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                System.Diagnostics.Process _proc = System.Diagnostics.Process.Start(_info);
            }
            catch
            {
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if(_flagLaunch) Do_Launch();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _timer.Stop();
                _timer.IsEnabled = false;
                // The flag is cleared before Close, so the Closed handler skips the launch.
                _flagLaunch = false;
                Close();
            }
            catch
            {
            }
        }
    }
}
