/*
 * Defines named license values that describe where a license may run, stored as either a string or
 * an integer. Value is the untyped form: the XML serializer writes it, and LicenseFile uses it
 * both in its signed text and in its machine checks. TypedValue is the same field with its real
 * type, hidden from XML and labelled for property grids. The XmlInclude attributes let a
 * List<LicenseBinding> hold either subclass when serialized.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik
{

[Serializable]
[XmlInclude(typeof(LicenseBindingString))]
[XmlInclude(typeof(LicenseBindingInteger))]
public abstract class LicenseBinding
{

    private string msKey;
    public abstract object Value { get; set; }

    // nur für XML -Serialisierung
    protected LicenseBinding()
    {
    }

    public string _Type
    {
        get
        {
            // Gives the full type name, such as "dorlaVik.LicenseBindingString", while
            // TypeAsString gives the short label.
            return GetType().ToString();
        }
    }

    public string Name
    {
        get
        {
            return msKey;
        }
        set
        {
            msKey = value;
        }
    }

    public abstract string TypeAsString();
}

[Serializable]
public class LicenseBindingInteger : LicenseBinding
{
    private int miValue = 0;
    [Browsable(false)]
    public override object Value
    {
        get
        {
            return miValue;
        }
        set
        {
            // Conversions.ToInteger accepts numbers and numeric strings, so "42" becomes 42; text
            // that is not numeric makes the setter throw.
            miValue = (int)Conversions.ToInteger(value);
        }
    }

    [XmlIgnore]
    [DisplayName("Wert")]
    public int TypedValue
    {
        get
        {
            return (int)miValue;
        }
        set
        {
            miValue = value;
        }
    }

    // nur für XML -Serialisierung
    protected LicenseBindingInteger()
    {
        miValue = 0;
    }

    public LicenseBindingInteger(string psName, int psVal)
    {
        miValue = 0;
        miValue = psVal;
        Name = psName;
    }

    public override string TypeAsString()
    {
        return "Integer";
    }
}

[Serializable]
public class LicenseBindingString : LicenseBinding
{
    private string msValue;

    [Browsable(false)]
    public override object Value
    {
        get
        {
            return msValue;
        }
        set
        {
            // LicenseFile upper-cases a binding's Value by calling ToUpper on it late-bound, which
            // a string value supports; its machine checks read their lists from bindings of this
            // kind.
            msValue = Conversions.ToString(value);
        }
    }

    [XmlIgnore]
    [DisplayName("Wert")]
    public string TypedValue
    {
        get
        {
            return msValue;
        }
        set
        {
            msValue = value;
        }
    }

    // nur für XML -Serialisierung
    protected LicenseBindingString()
    {
    }

    public LicenseBindingString(string psName, string psVal)
    {
        msValue = psVal;
        Name = psName;
    }

    public override string TypeAsString()
    {
        return "String";
    }
}
}
