/*
 * Describes how one table column is shown: its source name, an optional display name, a format
 * string, a hidden flag, a background color and an in-memory list of conditional formats.
 * GetCellLayout walks the conditional formats in list order. It returns the first one whose match
 * checker accepts the raw cell value or, for decimals and dates, the value formatted with
 * DataFormat. AddConditionalFormat and the prefix methods maintain that list, keyed by each
 * checker's IDString. CloneDirect copies only the five column settings, and the static
 * UseDirectClone switch chooses between it and the base clone.
 */
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.DataObjects;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.DataTypes.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects;

[Serializable]
public class ColumnLayoutDataObject : LayoutDataObject
{
    public override string ImageKey => "cells_column-paint";

    public string ColumnName { get; set; }
    public string ColumnDisplayName { get; set; }
    public bool Hidden { get; set; }
    public string DataFormat { get; set; }
    public ColorContainer BackgroundColor { get; set; }

    /// <summary>
    /// A hidden column always reports the same color the constructor uses as its default, whatever
    /// BackgroundColor holds.
    /// </summary>
    public ColorContainer BackgroundColorVisible
    {
        get
        {
            if (!Hidden)
            {
                return BackgroundColor;
            }
            else
            {
                return new ColorContainer(0, 255, 255, 255);
            }
        }
    }
    /// <summary>
    /// XmlSerializer skips this list, and its setter is private, so a deserialized object starts
    /// with the empty list from the initializer.
    /// </summary>
    [XmlIgnore]
    public List<TableCellLayout> ConditionalFormatListSearch { get; private set; } = new();
    /// <summary>
    /// The prefix is trimmed and compared with a case-sensitive StartsWith. Example: " grp_ "
    /// becomes "grp_" and matches IDString "grp_1". A blank prefix, or an empty list, returns
    /// false.
    /// </summary>
    public bool HasConditionalFormatsWithIDPrefix(string prefix)
    {
        if (string.IsNullOrWhiteSpace(prefix))
        {
            return false;
        }
        prefix = prefix.Trim();
        if (ConditionalFormatListSearch == null ||
            ConditionalFormatListSearch.Count == 0)
        {
            return false;
        }
        foreach (var condFormat in ConditionalFormatListSearch)
        {
            if (condFormat.MatchChecker != null &&
                !string.IsNullOrWhiteSpace(condFormat.MatchChecker.IDString) &&
                condFormat.MatchChecker.IDString.StartsWith(prefix))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Rebuilds the list without the matching entries and swaps in the new list. Entries with no
    /// checker or a blank IDString are always kept. A blank prefix leaves the list untouched.
    /// </summary>
    public void RemoveConditionalFormatsWithIDPrefix(string prefix)
    {
        if (string.IsNullOrWhiteSpace(prefix))
        {
            return;
        }
        prefix = prefix.Trim();
        if (ConditionalFormatListSearch == null ||
            ConditionalFormatListSearch.Count == 0)
        {
            return;
        }
        var cleanList = new List<TableCellLayout>();
        foreach (var condFormat in ConditionalFormatListSearch)
        {
            if (condFormat.MatchChecker == null ||
                string.IsNullOrWhiteSpace(condFormat.MatchChecker.IDString) ||
                !condFormat.MatchChecker.IDString.StartsWith(prefix))
            {
                cleanList.Add(condFormat);
            }
        }
        ConditionalFormatListSearch = cleanList;
    }
    /// <summary>
    /// Returns false without adding when the format or its checker is null, when the IDString is
    /// empty, or when an entry with the same IDString (ordinal compare) is already present. With
    /// insertFirst the format goes to index 0, so GetCellLayout tries it before all the others.
    /// </summary>
    public bool AddConditionalFormat(TableCellLayout condFormat, bool insertFirst = false)
    {
        if (condFormat == null ||
            condFormat.MatchChecker == null ||
            string.IsNullOrEmpty(condFormat.MatchChecker.IDString))
        {
            return false;
        }
        HashSet<string> set = new HashSet<string>();
        foreach (var condForm in ConditionalFormatListSearch)
        {
            set.Add(condForm.MatchChecker.IDString);
        }
        if (set.Contains(condFormat.MatchChecker.IDString))
        {
            return false;
        }
        set.Clear(); set = null;
        if (insertFirst)
        {
            ConditionalFormatListSearch.Insert(0, condFormat);
        }
        else
        {
            ConditionalFormatListSearch.Add(condFormat);
        }
        return true;
    }

    /// <summary>
    /// The first conditional format that matches wins, so list order decides between overlapping
    /// rules. For each format, the raw value is tried first, then the formatted text. Returns null
    /// when the list is empty or nothing matches.
    /// </summary>
    public TableCellLayout GetCellLayout(object cellVal)
    {
        if (ConditionalFormatListSearch == null || ConditionalFormatListSearch.Count == 0)
        {
            return null;
        }

        foreach (var condFormat in ConditionalFormatListSearch)
        {
            //datetime stuff is treated differently, because of database possibilities to query by date
            // Datatable does not support this by design
            if (!(cellVal is DateTime))
            {
                if (condFormat.MatchChecker.IsMatch(cellVal))
                {
                    return condFormat;
                }
            }
            else
            {
                // Only a free-text filter with the Condition criterion sees a raw DateTime; every
                // other checker sees a date only as formatted text below.
                if (condFormat.MatchChecker is FreeTextFilterSettings f &&
                    f.Criterion == TextFilterSettings.FilterCriteria.Condition &&
                    condFormat.MatchChecker.IsMatch(cellVal))
                {
                    return condFormat;
                }
            }
            // This stays null for types other than decimal and DateTime, so those values are only
            // ever tested raw.
            string formatVal = null;
            if (cellVal is decimal decVal)
            {
                if (string.IsNullOrWhiteSpace(DataFormat))
                {
                    // Example: 1234.5 becomes "1,234.5" and 1234.567 becomes "1,234.57" in a
                    // culture using comma grouping; separators follow the current culture.
                    formatVal = decVal.ToString("#,##0.0#", CultureInfo.CurrentCulture);
                }
                else
                {
                    //well lets hope its a valid number and not some smart ass'ery
                    formatVal = decVal.ToString(DataFormat, CultureInfo.CurrentCulture);
                }
            }
            else if (cellVal is DateTime dtVal)
            {
                if (string.IsNullOrWhiteSpace(DataFormat))
                {
                    // "d" is the current culture's short date pattern, so matching depends on the
                    // user's regional settings.
                    formatVal = dtVal.ToString("d", CultureInfo.CurrentCulture);
                }
                else
                {
                    formatVal = dtVal.ToString(DataFormat, CultureInfo.CurrentCulture);
                }
            }
            if (!string.IsNullOrWhiteSpace(formatVal))
            {
                if (condFormat.MatchChecker.IsMatch(formatVal))
                {
                    return condFormat;
                }
            }
        }
        //if no filter apply, dont apply any layout
        return null;
    }

    /// <summary>
    /// The switch is static, so it changes cloning for every instance at once.
    /// </summary>
    public static bool UseDirectClone { get; set; } = true;
    /// <summary>
    /// True only when a non-blank display name differs ordinally from ColumnName. Example: "Amount"
    /// shown as "Amount" returns false.
    /// </summary>
    public bool HasColumnDisplayNameSet()
    {
        if (string.IsNullOrWhiteSpace(ColumnDisplayName))
        {
            return false;
        }
        return !string.Equals(ColumnName, ColumnDisplayName);
    }
    /// <summary>
    /// Compares only the column name and format, ordinally; the display name, hidden flag and color
    /// may differ.
    /// </summary>
    public bool IsCompatible(ColumnLayoutDataObject other)
    {
        if (other == null)
        {
            return false;
        }
        if (!string.Equals(ColumnName, other.ColumnName))
        {
            return false;
        }
        if (!string.Equals(DataFormat, other.DataFormat))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Compares every setting that CloneDirect copies, so a direct clone matches its source;
    /// GlobalID and conditional formats are not compared.
    /// </summary>
    public bool IsMatch(ColumnLayoutDataObject other)
    {
        if (other == null)
        {
            return false;
        }
        if (!string.Equals(ColumnName, other.ColumnName))
        {
            return false;
        }
        if (!string.Equals(ColumnDisplayName, other.ColumnDisplayName))
        {
            return false;
        }
        if (!string.Equals(DataFormat, other.DataFormat))
        {
            return false;
        }
        if (other.Hidden != Hidden)
        {
            return false;
        }
        if (other.BackgroundColor != BackgroundColor)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Copies the format, hidden flag and color but not the names, so the target keeps its own
    /// column identity. A null source is ignored.
    /// </summary>
    public void ImportLayoutConfig(ColumnLayoutDataObject other)
    {
        if (other == null)
        {
            return;
        }
        DataFormat = other.DataFormat;
        Hidden = other.Hidden;
        BackgroundColor = other.BackgroundColor;
    }
    public override BaseDataObject Clone()
    {
        if (!UseDirectClone)
        {
            return base.Clone();
        }
        else
        {
            return CloneDirect();
        }
    }
    /// <summary>
    /// The clone gets a fresh GlobalID and starts with an empty conditional format list, because
    /// that list is not copied.
    /// </summary>
    private ColumnLayoutDataObject CloneDirect()
    {
        ColumnLayoutDataObject res = new ColumnLayoutDataObject()
        {
            GlobalID = Guid.NewGuid(),//new cloned object needs new ID
            ColumnName = ColumnName,
            ColumnDisplayName = ColumnDisplayName,
            Hidden = Hidden,
            DataFormat = DataFormat,
            BackgroundColor = BackgroundColor,
        };
        return res;
    }
    public ColumnLayoutDataObject() : base()
    {
        BackgroundColor = new ColorContainer(0, 255, 255, 255);
    }
    #region Abstract Code
    public override string GetValueDisplayString()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Only a blank ColumnName is invalid, and the error text is formatted with that blank name.
    /// </summary>
    public override ValidationStatus IsValid()
    {
        if (!string.IsNullOrWhiteSpace(ColumnName))
        {
            return new ValidationStatus(ValidationStatus.ValidationCode.Valid, "");
        }
        else
        {
            return new ValidationStatus(ValidationStatus.ValidationCode.DataObjectInvalid, string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataObjectInvalidValue, ColumnName));
        }
    }

    public override BaseResult ToResult(string resultID, Project project, string functionName)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// A column counts as either 0 or 1 hidden item.
    /// </summary>
    public override int GetNumHidden()
    {
        if (Hidden)
        {
            return 1;
        }
        return 0;
    }
    #endregion

    #region static functions
    /// <summary>
    /// Gives a visible layout with no format and no display name, and the same default color as the
    /// constructor.
    /// </summary>
    public static ColumnLayoutDataObject CreateEmptyLayout(string colName)
    {
        return new ColumnLayoutDataObject()
        {
            ColumnName = colName,
            Hidden = false,
            DataFormat = null,
            ColumnDisplayName = null,
            BackgroundColor = new ColorContainer(0, 255, 255, 255)
        };
    }
    #endregion
}
