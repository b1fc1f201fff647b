/*
 * Describes a plain-text result export with a ".txt" extension, optionally zipped. It builds a
 * multi-line summary that adds character length and row count from settings that are not written
 * to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;

namespace ApplicationLogic;

[Serializable]
public class ProjectResultExportSetupText : ProjectResultExportSetupBase
{
    // ------ Optional Export Settings ------

    [XmlIgnore]
    public int Length { get; set; }

    [XmlIgnore]
    public int RowCount { get; set; }

    // ------ Constructors ------
    public ProjectResultExportSetupText()
    { }

    // ------ Misc ------

    public override string GetExtension()
    {
        // For example, with CompressAfterExport set the result is ".txt.zip"; without it, ".txt".
        return ".txt" + (CompressAfterExport ? ".zip" : string.Empty);
    }

    public override string GetMetaDataInfo(Project project, BaseResult res)
    {
        string defaultInfo = base.GetMetaDataInfo(project, res);
        List<string> strList = new List<string>();
        if (!string.IsNullOrWhiteSpace(defaultInfo))
        {
            strList.Add(defaultInfo);
        }
        // Separates the base info from the text-specific lines. When there is no base info, the
        // blank line ends up first and is trimmed away.
        strList.Add(string.Empty);
        strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoExtension, GetExtension()));

        if (Length > 0)
        {
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoLengthChars, Length));
        }

        // Unlike Length, which needs a positive value, RowCount is listed from zero upward. A
        // default instance therefore still reports a row count of 0, and only a negative value
        // drops the line.
        if (RowCount >= 0)
        {
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoRowCount, RowCount));
        }

        string targetFilePath = GetResolvedTargetFilePath(project, res);
        if (!string.IsNullOrWhiteSpace(targetFilePath))
        {
            strList.Add(string.Empty);
            strList.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, targetFilePath));
        }

        bool hasValues = strList.Count > 0;
        // Joins the entries with CRLF and trims them, so no leading or trailing blank lines
        // remain.
        return hasValues ? string.Join("\r\n", strList).Trim() : string.Empty;
    }
}
