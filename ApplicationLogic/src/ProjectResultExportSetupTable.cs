/*
 * Describes a table result export. The chosen table format picks the file extension. Optional
 * dimension and header values, which XmlIgnore keeps out of XML, feed a multi-line summary text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;

namespace ApplicationLogic;

[Serializable]
public class ProjectResultExportSetupTable : ProjectResultExportSetupBase
{
    public ProjectResultExportSetupTableType Type { get; set; }

    /// <summary>
    /// Maps Type to its suffix and appends ".zip" when CompressAfterExport is set. For example, CSV
    /// with compression gives ".csv.zip". A Type outside the three cases leaves the suffix empty,
    /// so only ".zip" or "" remains.
    /// </summary>
    public override string GetExtension()
    {
        string ext = string.Empty;
        switch (Type)
        {
            case ProjectResultExportSetupTableType.OATable:
                ext = ".oabk";
                break;
            case ProjectResultExportSetupTableType.CSV:
                ext = ".csv";
                break;
            case ProjectResultExportSetupTableType.JSON:
                ext = ".json";
                break;
        }
        return ext + (CompressAfterExport ? ".zip" : string.Empty);
    }

    #region Optional Export Settings

    [XmlIgnore]
    public int DimensionCols { get; set; }

    [XmlIgnore]
    public int DimensionRows { get; set; }

    [XmlIgnore]
    public string FileExtension => GetExtension();

    [XmlIgnore]
    public List<string> Headers { get; set; } = new List<string>();


    #endregion Optional Export Settings

    // ------ Constructors ------
    public ProjectResultExportSetupTable()
    { }

    // ------ Misc ------

    public override string GetMetaDataInfo(Project project, BaseResult res)
    {
        string defaultInfo = base.GetMetaDataInfo(project, res);
        List<string> strList = new List<string>();

		if (!string.IsNullOrWhiteSpace(defaultInfo))
		{
			strList.Add(defaultInfo);
        }
		// The empty entry becomes a blank line that separates the base info from the export lines.
		// When there is no base info, it becomes a leading line break, which the final Trim
		// removes.
		strList.Add(string.Empty);
        strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoExtension, GetExtension()));
        strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoType, Type));
        
        // Dimensions are listed only when at least one of them is positive, so the default 0 by 0
        // adds no line.
        if (DimensionCols > 0 || DimensionRows > 0)
        {
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T2_ProjectResultExportMetaInfoTableDimensions, DimensionCols, DimensionRows));
        }

        // The target path gets its own block after a blank line, and only when it resolves to
        // non-blank text.
        string targetFilePath = GetResolvedTargetFilePath(project, res);
        if (!string.IsNullOrWhiteSpace(targetFilePath))
        {
            strList.Add(string.Empty);
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, targetFilePath));
        }

        bool hasValues = strList.Count > 0;
        // Joins the entries with CRLF and trims the result. For example, empty base info with a
        // CSV type yields text that starts with the extension line, not with a blank line.
        return hasValues ? string.Join("\r\n", strList).Trim() : string.Empty;
    }
}
