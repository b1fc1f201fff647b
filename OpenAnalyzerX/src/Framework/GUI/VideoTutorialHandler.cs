using System;
using System.Collections.Generic;
using ApplicationLogic.Apps;

namespace Framework.GUI
{
    /// <summary>
    /// The tutorial video links of the apps, by the app's global ID and a kind ("VID" for the video):
    /// URL and title. The main window fills it when it refreshes the tutorial video URLs.
    /// </summary>
    public class VideoTutorialHandler
    {
        private readonly Dictionary<string, Tuple<string, string>> _urls = new Dictionary<string, Tuple<string, string>>(StringComparer.OrdinalIgnoreCase);

        private static string Key(string globalID, string kind)
        {
            return (globalID ?? string.Empty).Trim() + "|" + (kind ?? string.Empty).Trim();
        }

        public void SetTutorialVideoURL(string globalID, string kind, string url, string title)
        {
            _urls[Key(globalID, kind)] = new Tuple<string, string>(url ?? string.Empty, title ?? string.Empty);
        }

        public void Clear()
        {
            _urls.Clear();
        }

        /// <summary>
        /// URL and title of the app's tutorial of that kind; two empty strings when there is none.
        /// </summary>
        public Tuple<string, string> GetTutorialVideoURL(BaseApp app, string kind)
        {
            if (app != null && _urls.TryGetValue(Key(app.GlobalID, kind), out Tuple<string, string> entry))
            {
                return entry;
            }
            return new Tuple<string, string>(string.Empty, string.Empty);
        }
    }
}
