/*
 * Defines typed license values by name: boolean, date, decimal, integer and string. Each subclass
 * keeps one typed field reached two ways: Value, an untyped property the XML serializer writes and
 * LicenseFile reads for its signed text, and TypedValue, the same field with its real type, hidden
 * from XML and labelled for property grids. Value setters convert their input through
 * Microsoft.VisualBasic Conversions, so a mismatched input throws at assignment. XmlInclude lets a
 * List<LicenseKey> hold any of the five subclasses.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik
{

[Serializable]
[XmlInclude(typeof(LicenseKeyBoolean))]
[XmlInclude(typeof(LicenseKeyDateTime))]
[XmlInclude(typeof(LicenseKeyInteger))]
[XmlInclude(typeof(LicenseKeyString))]
[XmlInclude(typeof(LicenseKeyDecimal))]
public abstract class LicenseKey
{

    private string msKey;
    public abstract object Value { get; set; }

    // nur für XML -Serialisierung
    protected LicenseKey()
    {
    }

    public string _Type
    {
        get
        {
            // Gives the full type name, such as "dorlaVik.LicenseKeyInteger", while TypeAsString
            // gives the short label "Integer".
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
public class LicenseKeyBoolean : LicenseKey
{

    private bool mbValue;

    [Browsable(false)]
    public override object Value
    {
        get
        {
            return mbValue;
        }
        set
        {
            // Conversions.ToBoolean turns true values, "True" or a nonzero number into true; text
            // it cannot read makes the setter throw.
            mbValue = Conversions.ToBoolean(value);
        }
    }

    [XmlIgnore]
    [DisplayName("Wert")]
    public bool TypedValue
    {
        get
        {
            return mbValue;
        }
        set
        {
            mbValue = value;
        }
    }

    // nur für XML -Serialisierung
    protected LicenseKeyBoolean()
    {
        mbValue = false;
    }

    public LicenseKeyBoolean(string psName, bool psVal)
    {
        mbValue = false;
        mbValue = psVal;
        Name = psName;
    }

    public override string TypeAsString()
    {
        return "Boolean";
    }
}

[Serializable]
public class LicenseKeyDateTime : LicenseKey
{
    private DateTime mdtValue;

    [Browsable(false)]
    public override object Value
    {
        get
        {
            return mdtValue;
        }
        set
        {
            // LicenseFile signs this value in a fixed pattern to whole seconds, so a change below
            // one second does not alter the signed text.
            mdtValue = Conversions.ToDate(value);
        }
    }

    [XmlIgnore]
    [DisplayName("Wert")]
    public DateTime TypedValue
    {
        get
        {
            return mdtValue;
        }
        set
        {
            mdtValue = value;
        }
    }

    // nur für XML -Serialisierung
    protected LicenseKeyDateTime()
    {
    }

    public LicenseKeyDateTime(string psName, DateTime psVal)
    {
        mdtValue = psVal;
        Name = psName;
    }

    public override string TypeAsString()
    {
        return "DateTime";
    }
}

[Serializable()]
public class LicenseKeyDecimal : LicenseKey
{
    private decimal mdValue;

    [System.ComponentModel.Browsable(false)]
    public override object Value
    {
        get
        {
            return mdValue;
        }
        set
        {
            // The signed text uses this decimal's own ToString output, so its printed form is what
            // the signature covers.
            mdValue = Conversions.ToDecimal(value);
        }
    }

    [XmlIgnore]
    [DisplayName("Wert")]
    public decimal TypedValue
    {
        get
        {
            return mdValue;
        }
        set
        {
            mdValue = value;
        }
    }

    // nur für XML -Serialisierung
    protected LicenseKeyDecimal()
    {
    }

    public LicenseKeyDecimal(string psName, decimal psVal)
    {
        mdValue = psVal;
        Name = psName;
    }

    public override string TypeAsString()
    {
        return "Decimal";
    }
}

[Serializable]
public class LicenseKeyInteger : LicenseKey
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
            // Conversions.ToInteger accepts numbers and numeric strings such as "42"; text that is
            // not numeric makes the setter throw.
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
    protected LicenseKeyInteger()
    {
        miValue = 0;
    }

    public LicenseKeyInteger(string psName, int psVal)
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
public class LicenseKeyString : LicenseKey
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
            // Non-string inputs are turned into their text, so 42 becomes "42". LicenseFile calls
            // ToString on Value when signing, so the value must not be null then.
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
    protected LicenseKeyString()
    {
    }

    public LicenseKeyString(string psName, string psVal)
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
