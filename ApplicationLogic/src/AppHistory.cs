/*
 * Records, for one application, the assigned values of every parameter signature flagged with
 * UseAssignmentHistroy, keyed by the parameter's Name. The constructor walks the app's signatures
 * once. Column-mapping signatures get a ColumnMappingParameterHistory that keeps whole lane
 * layouts, and all other flagged signatures get a plain ParameterHistory holding value and display
 * pairs. The protected constructor leaves ParameterHistories null until a setter fills it.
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
    public class AppHistory
    {
        public SerializableDictionary<string, ParameterHistory> ParameterHistories { get; set; }

        protected AppHistory()
        {
        }

        public AppHistory(ApplicationLogic.Apps.BaseApp app)
        {
            ParameterHistories = new SerializableDictionary<string, ParameterHistory>();

            foreach (BaseParameterSignature parameter in app.ParameterSignatures)
            {
                // Signatures without the flag get no entry, so a later lookup by their name finds
                // nothing.
                if (parameter.UseAssignmentHistroy)
                {
                    // The type test chooses the history kind: column mappings remember lane
                    // layouts instead of value and display pairs.
                    if(parameter is ColumnMappingParameterSignature)
                    {
                        ColumnMappingParameterHistory colParaHist = new ColumnMappingParameterHistory(parameter);
                        ParameterHistories.Add(parameter.Name, colParaHist);
                    }
                    else
                    {
                        ParameterHistory parameterHist = new ParameterHistory(parameter);
                        ParameterHistories.Add(parameter.Name, parameterHist);
                    }
                }
            }
        }
    }
}
