/*
 * Keeps one AppHistory per application, keyed by the app's GlobalID, and builds it from the app's
 * current parameter assignments whenever CreateAppHistory is called.
 */
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.ParameterSignatures;
using System;
using System.Xml.Serialization;
using Logging = NordaRa.Logging;
using NordaRa.GeneralTypes;
using Application = ApplicationLogic.Application;

namespace ApplicationLogic
{
    [Serializable]
    public class AppHistoryHandler
    {
        public SerializableDictionary<string, AppHistory> AppHistories { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public AppHistoryHandler()
        {
            AppHistories = new SerializableDictionary<string, AppHistory>();
        }

        /// <summary>
        /// Creates an history for the given application and adds it to the application's histories
        /// </summary>
        public void CreateAppHistory(ApplicationLogic.Apps.BaseApp app)
        {
            Logging.TraceEnterMethods();

            // An app with a null or empty GlobalID has no key to store under, so no history is
            // built or recorded for it.
            if (string.IsNullOrEmpty(app.GlobalID))
            {
                return;
            }

            AppHistory appHistory = new AppHistory(app);
            // The history is stored through the indexer under the app's GlobalID, so each app maps
            // to a single entry.
            AppHistories[app.GlobalID] = appHistory;

            Logging.TraceLeaveMethods();
        }
    }
}
