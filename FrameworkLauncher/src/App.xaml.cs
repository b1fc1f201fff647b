/*
 * Reads up to two command-line arguments, an executable name and an optional wait in milliseconds,
 * and opens the launcher window with them. A blank or missing name is passed on as an empty
 * string.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace FrameworkLauncher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Regex _rxMs = new Regex("^[0-9]+$");
            int _waitMs = -1;
            string _openAnalyzerXName = string.Empty;
            if (e.Args.Length>=1) {
                if (!string.IsNullOrWhiteSpace( e.Args[0]))
                {
                    _openAnalyzerXName = e.Args[0].Trim();
                }
            }
            if (e.Args.Length>=2)
            { 
                if (!string.IsNullOrWhiteSpace(e.Args[1]))
                {
                    // The digits-only pattern rejects signs, decimals and inner spaces before
                    // parsing. Digit strings too large for an int fail TryParse and leave the wait
                    // unset.
                    if(_rxMs.IsMatch(e.Args[1].Trim()))
                    {
                        int _iwait=-1;
                        if (int.TryParse(e.Args[1].Trim(),out _iwait))
                        {
                            if (_iwait>0) _waitMs = _iwait;
                        }
                    }
                }
            }
            // A positive wait is clamped to the range 1000 to 30000 ms, so "500" becomes 1000 and
            // "60000" becomes 30000. A missing, zero or rejected value becomes 0, which the window
            // treats as launching with no countdown.
            if (_waitMs > 0)
            {
                if (_waitMs<1000) _waitMs = 1000;
                if (_waitMs>30000) _waitMs = 30000;
            }
            else
            {
                _waitMs = 0;
            }
            MainWindowLauncher mainWindow = new MainWindowLauncher(_openAnalyzerXName, _waitMs);
            mainWindow.Show();
        }
    }
}
