/*
 * Row filters that decide, one cell at a time, whether a text column value passes a comparison
 * against a fixed string or length given to the BaseTextFilter constructor along with the column
 * name. Each class overrides AcceptValue and first handles null and DBNull.Value before comparing.
 * Positive tests (equals, contains, starts or ends with, length equals, longer than) reject a
 * missing value, and their negated counterparts accept it. TextShorterThan also rejects a missing
 * value.
 */
using System;
using Database.TableOperations.Filters.Schemas;

namespace Database.TableOperations.Filters.Schemas;
public sealed class IsTextEqual : BaseTextFilter
{
    public IsTextEqual(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    /// <summary>
    /// The cell is compared through ToString, so a non-string cell such as the integer 42 matches a
    /// compare value of "42".
    /// </summary>
    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            return false;
        }
        return CompareValue.Equals(value.ToString());
    }
}

public sealed class IsTextNotEqual : BaseTextFilter
{
    public IsTextNotEqual(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        // As the complement of IsTextEqual, a missing value counts as not equal and is accepted.
        if (value == DBNull.Value || value is null)
        {
            return true;
        }
        return !CompareValue.Equals(value.ToString());
    }
}

public sealed class TextContains : BaseTextFilter
{
    public TextContains(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            return false;
        }
        // Unlike IsTextEqual, the cell is cast rather than converted, so a non-string value throws
        // InvalidCastException instead of being rejected.
        return ((string)value).Contains(CompareValue);
    }
}

public sealed class TextContainsNot : BaseTextFilter
{
    public TextContainsNot(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            // A missing value contains nothing, so the negated test lets it through.
            return true;
        }
        return !((string)value).Contains(CompareValue);
    }
}

public sealed class TextEndsNotWith : BaseTextFilter
{
    public TextEndsNotWith(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            // A missing value has no ending, so it passes the negated test.
            return true;
        }
        return !((string)value).EndsWith(CompareValue);
    }
}

public sealed class TextEndsWith : BaseTextFilter
{
    public TextEndsWith(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            return false;
        }
        return ((string)value).EndsWith(CompareValue);
    }
}

public sealed class TextLengthEquals : BaseTextFilter
{
    public TextLengthEquals(string columnName, int compareLength) : base(columnName, compareLength)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            return false;
        }
        // Length counts UTF-16 code units, so with a compare length of 3, "abc" passes and "ab"
        // fails.
        var valueLength = ((string)value).Length;
        return CompareLength == valueLength;
    }
}

public sealed class TextLengthEqualsNot : BaseTextFilter
{
    public TextLengthEqualsNot(string columnName, int compareLength) : base(columnName, compareLength)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            // A missing value has no length to match, so the negated length test accepts it.
            return true;
        }
        var valueLength = ((string)value).Length;
        return !(CompareLength == valueLength);
    }
}

public sealed class TextLongerThan : BaseTextFilter
{
    public TextLongerThan(string columnName, int compareLength) : base(columnName, compareLength)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            return false;
        }
        var valueLength = ((string)value).Length;
        // The comparison is strict: with a compare length of 3, "abcd" (4) passes but "abc" (3)
        // does not.
        return valueLength > CompareLength;
    }
}

public sealed class TextShorterThan : BaseTextFilter
{
    public TextShorterThan(string columnName, int compareLength) : base(columnName, compareLength)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            // A missing value is rejected here rather than being treated as length zero, so null
            // never counts as shorter.
            return false;
        }
        var valueLength = ((string)value).Length;
        // Strict as well: with a compare length of 3, "ab" (2) passes and "abc" (3) fails.
        return valueLength < CompareLength;
    }
}

public sealed class TextStartsNotWith : BaseTextFilter
{
    public TextStartsNotWith(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            // A missing value has no prefix, so the negated prefix test accepts it.
            return true;
        }
        return !((string)value).StartsWith(CompareValue);
    }
}

public sealed class TextStartsWith : BaseTextFilter
{
    public TextStartsWith(string columnName, string compareValue) : base(columnName, compareValue)
    { }

    public override bool AcceptValue(object value)
    {
        if (value == DBNull.Value || value is null)
        {
            return false;
        }
        return ((string)value).StartsWith(CompareValue);
    }
}
