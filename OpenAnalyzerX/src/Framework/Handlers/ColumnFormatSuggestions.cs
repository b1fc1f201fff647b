/*
 * Builds the list of display-format choices offered for one or more columns. For picks a list from
 * the column types through Suggest, whose every result starts with an empty entry meaning no
 * format. If the caller's current format is not in that list, For puts it directly after that
 * empty entry. Plain lists the formats of one type; WithHeadings groups the number, date and time
 * formats under localized heading rows marked IsHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.DatabaseWrapper.Columns;

namespace Framework.Handlers;

/// <summary>
/// Suggests display formats for one or several columns.
/// </summary>
internal static class ColumnFormatSuggestions
{
    internal static List<Suggestion> For(IEnumerable<BaseColumn>? columns, string? currentFormat = null)
    {
        var list = Suggest(columns);

        // The current format is compared ordinally with non-heading entries only, so a text equal
        // to a heading label is still added. Example: with decimal columns and "0.0", the list
        // becomes "", "0.0", "0", "#,##0" and so on.
        if (!string.IsNullOrWhiteSpace(currentFormat) && !list.Any(entry => !entry.IsHeader && string.Equals(entry.Text, currentFormat, StringComparison.Ordinal)))
        {
            // Index 1 is always valid because every list from Suggest holds at least the empty
            // entry.
            list.Insert(1, new Suggestion(currentFormat, false));
        }

        return list;
    }

    private static List<Suggestion> Suggest(IEnumerable<BaseColumn>? columns)
    {
        // Null input and null elements are dropped, so a null or all-null collection takes the
        // empty-case path.
        var definitions = (columns ?? []).Where(column => column is not null).ToList();

        if (definitions.Count == 0)
        {
            return WithHeadings();
        }

        // Each test needs every column to match, so a mix such as one decimal and one long column
        // fails all of them and ends in WithHeadings. Decimal, long and Guid use is, which also
        // accepts derived types. Date and time compare the exact type, so a type derived from
        // DateColumn matches neither test.
        if (definitions.All(column => column is DecimalColumn)) return Plain(_Decimal);
        if (definitions.All(column => column is LongColumn)) return Plain(_WholeNumber);
        if (definitions.All(column => column.GetType() == typeof(DateColumn))) return Plain(_Date);
        if (definitions.All(column => column.GetType() == typeof(TimeColumn))) return Plain(_Time);
        if (definitions.All(column => column is GuidColumn)) return Plain(_Guid);

        // Text and booleans have nothing numeric to suggest.
        if (definitions.All(column => column is TextColumn or BoolColumn))
        {
            // Only the no-format entry is offered.
            return [new Suggestion(string.Empty, false)];
        }

        // Values can be of different types here, so every applicable suggestion is listed instead of guessing.
        return WithHeadings();
    }

    internal static List<Suggestion> For(BaseColumn column, string? currentFormat = null)
    {
        // The single column goes in a one-element collection, so a null column is filtered out in
        // Suggest and gets the grouped list.
        return For([column], currentFormat);
    }

    private static List<Suggestion> Plain(string[] formats)
    {
        var list = new List<Suggestion> { new(string.Empty, false) };

        list.AddRange(formats.Select(format => new Suggestion(format, false)));

        return list;
    }

    private static List<Suggestion> WithHeadings()
    {
        var list = new List<Suggestion> { new(string.Empty, false) };

        // Whole-number and Guid formats are not part of this grouped list, and the date and time
        // formats share the one date heading.
        list.Add(new Suggestion(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_NumberFormats, true));
        list.AddRange(_Decimal.Select(format => new Suggestion(format, false)));

        list.Add(new Suggestion(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_DateFormats, true));
        list.AddRange(_Date.Select(format => new Suggestion(format, false)));
        list.AddRange(_Time.Select(format => new Suggestion(format, false)));

        return list;
    }

    private static readonly string[] _Decimal = ["0", "#,##0", "#,##0.00", "#,##0.####", "#,##0.########", "#,##0.##########", "#,##0.00 €", "#,##0.00 $", "#,##0.00 'EUR'", "C", "P", "g"];
    private static readonly string[] _WholeNumber = ["0", "#,##0", "#,##0 'Stk.'", "C", "P", "g"];
    private static readonly string[] _Date = ["dd.MM.yy", "dd.MM.yyyy", "dd MMMM yyyy", "dd.MM.yyyy HH:mm:ss", "'Stand' dd.MM.yyyy"];
    private static readonly string[] _Time = ["HH:mm", "HH:mm:ss", "HH:mm:ss.fff", "HH:mm:ss.fffffff", "HH:mm:ss 'Uhr'", "T"];
    private static readonly string[] _Guid = ["D", "N", "B", "P"];

    /// <summary>
    /// One format suggestion. <see cref="IsHeader"/> marks a group heading.
    /// </summary>
    internal readonly record struct Suggestion(string Text, bool IsHeader);
}
