/*
 * Holds one named statistic for selected table cells and formats it for display. ValueString
 * prefers the trimmed custom text. Otherwise it formats Value with the optional format string.
 * Value -1 is the default and counts as no value, giving null. For example, 12.5 with format "N2"
 * gives "12.50" in a culture using '.' as decimal separator.
 */
using System;

namespace ApplicationLogic.DataTypes.DataObjects
{
    public class TableResultSelectedCellsStatsNodeHandler
    {
        public string Name { get; }
        public decimal Value { get; } = decimal.MinusOne;
        private string _format { get; }
        private string _customInfo { get; }

        public TableResultSelectedCellsStatsNodeHandler(string name, decimal value, string format, string customInfo = null)
        {
            this.Name = name;
            this.Value = value;
            this._format = format;
            this._customInfo = customInfo;
        }

        public string ValueString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this._customInfo))
                {
                    return _customInfo.Trim();
                }

                if (this.Value != decimal.MinusOne)
                {
                    if (!string.IsNullOrWhiteSpace(this._format))
                    {
                        return this.Value.ToString(this._format);
                    }
                    else
                    {
                        return this.Value.ToString();
                    }
                }
                else
                {
                    return null;
                }
                
            }
        }
    }
}
