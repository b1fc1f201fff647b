/*
 * Stores an RGBA color as four bytes and keeps a matching set of float values in step with them.
 * Each byte setter recomputes its float, and each float setter recomputes its byte. Alpha maps
 * linearly as byte divided by 255. Red, green and blue go through the sRGB transfer curve, so
 * their floats are linear-light values rather than byte/255. Constructors fill the white,
 * zero-alpha default first and then route their values through the byte setters, so both sets
 * agree; equality and hashing look only at the bytes.
 */
using System;

namespace ApplicationLogic.DataTypes.DataObjects;

/// <summary>
/// Represents RGBA colors as usual Byte value from 0-255 and provides 
/// a scaled float representation value from 0.0 - 1.0
/// </summary>
[Serializable()]
public struct ColorContainer
{

	/// <summary>
	/// Byte channels, 0-255; these are the values compared, hashed and printed.
	/// </summary>
	private byte _A;
	private byte _R;
	private byte _G;
	private byte _B;

	/// <summary>
	/// Float channels kept in step with the bytes; alpha is byte/255, the colors are sRGB-decoded.
	/// </summary>
	private float _ScA;
	private float _ScR;
	private float _ScG;
	private float _ScB;

    /// <summary>
    /// Initilaize with empty values. RGB 255 meaning white.
    /// </summary>
	public ColorContainer()
	{
		this._A = 0;
		this._R = 255;
		this._G = 255;
		this._B = 255;

		this._ScA = 0;
		this._ScR = 1;
		this._ScG = 1;
		this._ScB = 1;
	}

    /// <summary>
    /// Initialize with RGBA values
    /// </summary>
	public ColorContainer(byte aVal, byte rVal, byte gVal, byte bVal)
	{
		// Every field is assigned before the property setters run, because those setters are
		// instance members that read and write this.
		this._A = 0;
		this._R = 255;
		this._G = 255;
		this._B = 255;

		this._ScA = 0;
		this._ScR = 1;
		this._ScG = 1;
		this._ScB = 1;

		this.Alpha = aVal;
		this.Red = rVal;
		this.Green = gVal;
		this.Blue = bVal;
	}

    /// <summary>
    /// Initialize with RGB. Alpha is set to value 1.0;
    /// </summary>
	public ColorContainer(byte rVal, byte gVal, byte bVal)
	{
		this._A = 0;
		this._R = 255;
		this._G = 255;
		this._B = 255;

		this._ScA = 0;
		this._ScR = 1;
		this._ScG = 1;
		this._ScB = 1;

		// The three-value form is fully opaque: alpha 255 becomes LinearAlpha 1.0.
		this.Alpha = 255;
		this.Red = rVal;
		this.Green = gVal;
		this.Blue = bVal;
	}

    /// <summary>
    /// Initialize with Hexvalue #RRGGBB or #AARRGGBB
    /// </summary>
    public ColorContainer(string colCode)
    {
        this._A = 0;
        this._R = 255;
        this._G = 255;
        this._B = 255;

        this._ScA = 0;
        this._ScR = 1;
        this._ScG = 1;
        this._ScB = 1;

        // Defaults are kept when the text is empty, whitespace or matches neither pattern, for
        // example "FF0000" without a '#'. The result is zero-alpha white, which IsTransparentColor
        // reports as true.
        byte atemp = 0;
        byte rtemp = 255;
        byte gtemp = 255;
        byte btemp = 255;

        if(!string.IsNullOrWhiteSpace(colCode))
        {
            // Uppercasing lets lowercase digits such as "#ff8800" match the uppercase-only
            // patterns.
            colCode = colCode.Trim().ToUpper();

            System.Text.RegularExpressions.Regex regex4 =
                new System.Text.RegularExpressions.Regex("^#([0-9A-F]{2})([0-9A-F]{2})([0-9A-F]{2})([0-9A-F]{2})$");
            System.Text.RegularExpressions.Regex regex3 =
                new System.Text.RegularExpressions.Regex("^#([0-9A-F]{2})([0-9A-F]{2})([0-9A-F]{2})$");

            // The eight-digit form is read alpha first: "#80FF0000" gives A=128, R=255, G=0, B=0.
            if(regex4.IsMatch(colCode))
            {
                //Get returned groups values
                var m = regex4.Match(colCode);
                try
                {
                    atemp = Convert.ToByte(m.Groups[1].Value, 16);
                    rtemp = Convert.ToByte(m.Groups[2].Value, 16);
                    gtemp = Convert.ToByte(m.Groups[3].Value, 16);
                    btemp = Convert.ToByte(m.Groups[4].Value, 16);

                }
                catch (Exception)
                {
                    atemp = 0;
                    rtemp = 255;
                    gtemp = 255;
                    btemp = 255;
                }

            }
            else if(regex3.IsMatch(colCode))
            {
                var m = regex3.Match(colCode);
                try
                {
                    atemp = 255;
                    rtemp = Convert.ToByte(m.Groups[1].Value, 16);
                    gtemp = Convert.ToByte(m.Groups[2].Value, 16);
                    btemp = Convert.ToByte(m.Groups[3].Value, 16);

                }
                catch (Exception)
                {
                    atemp = 0;
                    rtemp = 255;
                    gtemp = 255;
                    btemp = 255;
                }
            }
        }

        // Assigning through the properties fills the float fields as well as the bytes.
        this.Alpha = atemp;
        this.Red = rtemp;
        this.Green = gtemp;
        this.Blue = btemp;

    }

	/// <summary>
	/// Represents the alpha value
	/// </summary>
	public byte Alpha
	{
		get
		{
			return this._A;
		}
		set
		{
			this._A = value;
			this._ScA = this.ByteToFloatAlpha(this._A);
		}
	}

	/// <summary>
	/// Represents the red color
	/// </summary>
	public byte Red
	{
		get
		{
			return this._R;
		}
		set
		{
			this._R = value;
			this._ScR = this.ByteToFloat(this._R);
		}
	}

	/// <summary>
	/// Represents the Green color
	/// </summary>
	public byte Green
	{
		get
		{
			return this._G;
		}
		set
		{
			this._G = value;
			this._ScG = this.ByteToFloat(this._G);
		}
	}

    /// <summary>
    /// Represents the Blue color
    /// </summary>
    public byte Blue
	{
		get
		{
			return this._B;
		}
		set
		{
			this._B = value;
			this._ScB = this.ByteToFloat(this._B);
		}
	}

	/// <summary>
	/// Represents the alpha value
	/// </summary>
	public float LinearAlpha
	{
		get
		{
			return this._ScA;
		}
		set
		{
			// The float is stored as given, while the byte is clamped. After LinearAlpha = 1.5,
			// the getter returns 1.5 but Alpha is 255.
			this._ScA = value;
			this._A = this.FloatToByteAlpha(this._ScA);
		}
	}

	/// <summary>
	/// Represents the red color
	/// </summary>
	public float LinearRed
	{
		get
		{
			return this._ScR;
		}
		set
		{
			this._ScR = value;
			// The float is kept unclamped, but FloatToByte maps anything at or above 1 to 255 and
			// anything at or below 0 to 0.
			this._R = this.FloatToByte(this._ScR);
		}
	}

	/// <summary>
	/// Represents the Green color
	/// </summary>
	public float LinearGreen
	{
		get
		{
			return this._ScG;
		}
		set
		{
			this._ScG = value;
			this._G = this.FloatToByte(this._ScG);
		}
	}

	/// <summary>
	/// Represents the Blue color
	/// </summary>
	public float LinearBlue
	{
		get
		{
			return this._ScB;
		}
		set
		{
			this._ScB = value;
			this._B = this.FloatToByte(this._ScB);
		}
	}

    /// <summary>
    /// Is TRUE if all Color fields RGB[A] are default value
    /// </summary>
    public bool IsTransparentColor
	{
		get
		{
			// True only for the exact default. A zero-alpha black such as #00000000 returns false.
			if(this._A == 0 && this._R == 255 && this._G == 255 && this._B == 255)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

    /// <summary>
    /// returns: #AARRGGBB
    /// </summary>
    public string GetValueDisplayString()
    {
		// Channel order is alpha first, and Convert.ToHexString yields uppercase: A=255, R=16,
		// G=32, B=48 gives "#FF102030".
		byte[] arr = {this._A, this._R, this._G, this._B};
        return string.Format("#{0}", Convert.ToHexString(arr));
    }

    #region conversions

	private float ByteToFloatAlpha(byte value)
    {
	    // This Decimal is 2550 with scale 1, which is 255.0. The quotient is rounded to 8 places,
	    // so 128 becomes 0.50196078.
	    System.Decimal dval = System.Convert.ToDecimal(value) / new Decimal(2550, 0, 0, false, 1);
	    return System.Convert.ToSingle(System.Math.Round(dval, 8, System.MidpointRounding.AwayFromZero));
    }

    private float ByteToFloat(byte bval)
    {
        var val = bval / 255f;

        if (val > 0.0)
        {
            // This is the linear segment of the sRGB decode: byte 10 gives 0.0392/12.92 ≈ 0.00304.
            // Byte 128 takes the power branch instead: ((0.50196+0.055)/1.055)^2.4 ≈ 0.216.
            if (val <= 0.04045)
            {
                return val / 12.92f;
            }
            else if (val < 1.0)
            {
                return (float)System.Math.Pow((val + 0.055) / 1.055, 2.4);
            }
            return 1;
        }
        else
        {
            return 0;
        }
    }

    private byte FloatToByteAlpha(float value)
    {
	    if(value < 0.0)
	    {
		    value = 0f;
	    }
		if(value > 1.0)
		{
			value = 1f;
		}
		
		// The input is clamped to 0..1, multiplied by 255 and rounded half away from zero, so 0.5
		// becomes 127.5 and then 128.
		return System.Convert.ToByte(System.Math.Round(System.Convert.ToDecimal(value) * new Decimal(2550, 0, 0, false, 1), 0, System.MidpointRounding.AwayFromZero));
    }

    private byte FloatToByte(float val)
    {
        if (val > 0.0)
        {
            if (val <= 0.0031308)
            {
                // Adding 0.5 before the truncating cast rounds to the nearest byte.
                return (byte)((255f * val) * 12.92f + 0.5f);
            }
            else if (val < 1.0)
            {
                // This is the sRGB encode, the inverse of ByteToFloat. For 0.216: 0.216^(1/2.4) ≈
                // 0.528, then 1.055·0.528−0.055 ≈ 0.502, then ×255 ≈ 128.04, which gives 128, so
                // the byte round-trips.
                return (byte)((255f * (1.055f * System.Convert.ToSingle(System.Math.Pow(val, 1 / 2.4)) - 0.055f)) + 0.5f);
            }
            return 255;
        }
        else
        {
            return 0;
        }
    }

    #endregion
    #region operators

    public static bool operator ==(ColorContainer a, ColorContainer b)
    {
	    // Only the bytes are compared. Two values whose float fields differ but convert to the
	    // same bytes are equal.
	    if(a.Alpha != b.Alpha)
	    {
		    return false;
	    }
	    if(a.Red != b.Red)
	    {
		    return false;
	    }
	    if(a.Green != b.Green)
	    {
		    return false;
	    }
	    if(a.Blue != b.Blue)
	    {
		    return false;
	    }
	    return true;
    }
    
    public static bool operator !=(ColorContainer a, ColorContainer b)
    {
	    return !(a == b);
    }
    
    public override bool Equals(object? obj)
    {
	    // A boxed ColorContainer compares by its bytes, and any other type or null gives false.
	    if(obj is ColorContainer)
	    {
		    ColorContainer o = (ColorContainer)obj;
		    return (this == o);
	    }
	    
	    return false;
    }

    public override int GetHashCode()
    {
	    // The hash uses the same four bytes as ==, so equal values hash alike.
	    return HashCode.Combine(this._A, this._R, this._G, this._B);
    }

    #endregion
}
