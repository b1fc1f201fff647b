/*
 * Accumulates amounts for one named node: an overall sum, count, minimum and maximum, a
 * positive/negative split, and separate per-flag totals and counts keyed by the uppercased flag
 * text. AddValue and AddValueBilanz are the only methods here that write these statistics, and
 * they differ only in when a flagged value also reaches the overall figures. The Display
 * properties turn the stored figures into "amount / count" text and fall back to "- / -" when
 * nothing was recorded. FlagValues and FlagCounts are always filled together, so a key present in
 * one is also present in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;



namespace AccountingTree3
{
    [Serializable()]
    public class Aggregation
    {
        private string _Name;

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        private double _Sum;

        public double Sum
        {
            get
            {
                return _Sum;
            }
            set
            {
                _Sum = value;
            }
        }

        /// <summary>
        /// Positive/negative split of the same amounts that feed Sum, so positive plus negative
        /// equals Sum as long as only the two Add methods write them.
        /// </summary>
        private AccountValues _values;
        public AccountValues values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }

        private decimal _Min;

        public decimal Min
        {
            get
            {
                return _Min;
            }
            set
            {
                _Min = value;
            }
        }

        private decimal _Max;

        public decimal Max
        {
            get
            {
                return _Max;
            }
            set
            {
                _Max = value;
            }
        }

        private long _Count;

        public long Count
        {
            get
            {
                return _Count;
            }
            set
            {
                _Count = value;
            }
        }

        /// <summary>
        /// Per-flag positive/negative totals keyed by the uppercased flag, so "Vortrag" and
        /// "VORTRAG" share one entry.
        /// </summary>
        private Dictionary<String, AccountValues> _FlagValues;

        public Dictionary<String, AccountValues> FlagValues
        {
            get
            {
                return _FlagValues;
            }
            set
            {
                _FlagValues = value;
            }
        }

        private Dictionary<String, long> _FlagCounts;

        public Dictionary<String, long> FlagCounts
        {
            get
            {
                return _FlagCounts;
            }
            set
            {
                _FlagCounts = value;
            }
        }

        public string DisplayValue
        {
            get
            {
                string Display = "- / -";
                // Count, not Sum, decides the fallback, so amounts that cancel out to 0 still show
                // as a currency zero together with their count.
                if (this.Count > 0)
                {
                    Display = Strings.Format(this.Sum, "C") + " / " + Strings.Format(this.Count, "#,###");
                }

                return Display;
            }
        }

        public string DisplayVortrag
        {
            get
            {
                string Display = "- / -";

                AccountValues aAggV1 = null;

                // Only an existing VORTRAG entry produces text; the matching count is in
                // FlagCounts because both dictionaries are filled in the same step.
                if (this.FlagValues.TryGetValue("VORTRAG", out aAggV1))
                {
                    long lnCount;
                    this.FlagCounts.TryGetValue("VORTRAG", out lnCount);

                    Display = Strings.Format(aAggV1.getSaldo(AccountValues.TYPES.TOTAL), "C") + " / " + Strings.Format(lnCount, "#,###");
                }

                return Display;
            }
        }

        public string DisplayAbschluss
        {
            get
            {
                string Display = "- / -";

                AccountValues aAggV2 = null;

                if (this.FlagValues.TryGetValue("ABSCHLUSS", out aAggV2))
                {
                    long lnCount;
                    this.FlagCounts.TryGetValue("ABSCHLUSS", out lnCount);

                    Display = Strings.Format(aAggV2.getSaldo(AccountValues.TYPES.TOTAL), "C") + " / " + Strings.Format(lnCount, "#,###");
                }

                return Display;
            }
        }

        public Aggregation()
        {
            this._Name = "";
            this._Sum = 0;
            this._values = new AccountValues();
            // All 96 bits set with scale 0 is decimal.MaxValue, so the first recorded value always
            // becomes the minimum; likewise Max starts at decimal.MinValue. While Count is 0 both
            // keep these extremes.
            this._Min = new decimal(-1, -1, -1, false, 0);
            this._Max = new decimal(-1, -1, -1, true, 0);
            this._Count = 0;
            this._FlagValues = new Dictionary<String, AccountValues>();
            this._FlagCounts = new Dictionary<String, long>();
        }

        public Aggregation(string psName)
        {
            this._Name = "";
            this._Sum = 0;
            this._values = new AccountValues();
            this._Min = new decimal(-1, -1, -1, false, 0);
            this._Max = new decimal(-1, -1, -1, true, 0);
            this._Count = 0;
            this._FlagValues = new Dictionary<String, AccountValues>();
            this._FlagCounts = new Dictionary<String, long>();
            this._Name = psName;
        }

        /// <summary>
        /// Unflagged values update only the overall statistics, and flagged values update only the
        /// per-flag entries, so Sum and Count leave them out. Example: AddValue(100, null) then
        /// AddValue(-30, ["x"]) leaves Sum 100, Count 1, and FlagValues["X"].negative -30.
        /// </summary>
        public void AddValue(decimal pdValue, string[] psFlags)
        {
            if (psFlags == null || psFlags.Count() == 0)
            {
                this._Sum = this._Sum + Convert.ToDouble(pdValue);

                if (decimal.Compare(pdValue, 0) < 0)
                {
                    this.values.negative += Convert.ToDouble(pdValue);
                }
                else
                {
                    this.values.positive += Convert.ToDouble(pdValue);
                }

                this._Count = this._Count + 1;
                if (decimal.Compare(pdValue, this._Min) < 0)
                {
                    this._Min = pdValue;
                }
                if (decimal.Compare(pdValue, this._Max) > 0)
                {
                    this._Max = pdValue;
                }
            }
            else
            {
                // A flag listed twice in one call is added and counted twice.
                foreach (var lsFlag in psFlags)
                {
                    AccountValues oldAggregation = null;
                    // An existing entry is updated in place through the indexer; the first
                    // occurrence of a flag creates both its value and its count entry with a count
                    // of 1.
                    if (this.FlagValues.TryGetValue(lsFlag.ToUpper(), out oldAggregation))
                    {
                        this.FlagValues[lsFlag.ToUpper()].addValue(Convert.ToDouble(pdValue));
                        this.FlagCounts[lsFlag.ToUpper()] += 1;
                    }
                    else
                    {
                        oldAggregation = new AccountValues();

                        oldAggregation.addValue(Convert.ToDouble(pdValue));

                        this.FlagValues.Add(lsFlag.ToUpper(), oldAggregation);
                        this.FlagCounts.Add(lsFlag.ToUpper(), 1);
                    }
                }
            }

        }

        /// <summary>
        /// Like AddValue, but a value flagged VORTRAG also enters the overall statistics while
        /// still being recorded per flag. Example: AddValueBilanz(100, ["VORTRAG"]) and
        /// AddValueBilanz(-40, ["ABSCHLUSS"]) give Sum 100, Count 1, and per-flag totals 100 and
        /// -40.
        /// </summary>
        public void AddValueBilanz(decimal pdValue, string[] psFlags)
        {
            // The VORTRAG test is an exact, case-sensitive match, whereas flag keys below are
            // uppercased, so "vortrag" is filed under VORTRAG but stays out of Sum and Count.
            if (psFlags == null || psFlags.Count() == 0 || psFlags.Contains("VORTRAG"))
            {
                this._Sum = this._Sum + Convert.ToDouble(pdValue);
                // Here the split goes through AccountValues.addValue, which puts zero on the
                // positive side, matching the explicit comparison in AddValue.
                this.values.addValue(Convert.ToDouble(pdValue));

                this._Count = this._Count + 1;
                if (decimal.Compare(pdValue, this._Min) < 0)
                {
                    this._Min = pdValue;
                }
                if (decimal.Compare(pdValue, this._Max) > 0)
                {
                    this._Max = pdValue;
                }
            }

            if (psFlags != null && psFlags.Count() > 0)
            {
                foreach (var lsFlag in psFlags)
                {
                    AccountValues oldAggregation = null;
                    if (this.FlagValues.TryGetValue(lsFlag.ToUpper(), out oldAggregation))
                    {
                        this.FlagValues[lsFlag.ToUpper()].addValue(Convert.ToDouble(pdValue));
                        this.FlagCounts[lsFlag.ToUpper()] += 1;
                    }
                    else
                    {
                        oldAggregation = new AccountValues();
                        oldAggregation.addValue(Convert.ToDouble(pdValue));

                        this.FlagValues.Add(lsFlag.ToUpper(), oldAggregation);
                        this.FlagCounts.Add(lsFlag.ToUpper(), 1);
                    }
                }
            }
        }


    }


}
