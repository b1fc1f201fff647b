namespace dorlaVik
{

/// <summary>
/// Held by LicenseFile; no member of it is used.
/// </summary>
public class HashHandler
{
}
}
