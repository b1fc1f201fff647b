using DevExpress.Xpf.Editors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ApplicationLogics = ApplicationLogic.Application;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Helper;

namespace Framework.Handlers;

/// <summary>
/// Validates a typed display format against one or several columns.
/// </summary>
internal static class ColumnFormatValidation
{
    /// <summary>
    /// Warns when any non-null column rejects the format. With no columns, or only nulls, every
    /// format passes.
    /// </summary>
    internal static void Check(ValidationEventArgs e, IEnumerable<BaseColumn>? columns)
    {
        var format = e?.Value as string;

        if (format is null || string.IsNullOrWhiteSpace(format))
        {
            // Empty is a valid way of saying "do not apply a format".
            return;
        }

        try
        {
            if (!(columns ?? [])
                    .Where(column => column is not null)
                    .Any(column => !DisplayFormatHelper.IsApplicable(format, column.GetDataType())))
            {
                return;
            }

            var message = string.Format(ApplicationLogics.LanguageHandler.AllText.Messages.Informations.T1_ColumnFormatNotApplicable, format);

            // Reported as a warning rather than an error.
            e!.IsValid = false;
            e.ErrorType = ErrorType.Warning;
            e.ErrorContent = message;
            e.Handled = true;
        }
        catch (System.Exception)
        {
            // Never fail a keystroke.
        }
    }
}
