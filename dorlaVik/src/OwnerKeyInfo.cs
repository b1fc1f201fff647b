/*
 * Holds a key owner's contact details as public string fields for XML serialization; both
 * constructors start every field as an empty string.
 */
using System;

namespace dorlaVik
{

[Serializable]
public class OwnerKeyInfo
{
    public string Firstname;
    public string Lastname;
    public string Company;
    public string Adress;
    public string Email;
    public string Country;

    public OwnerKeyInfo()
    {
        Firstname = "";
        Lastname = "";
        Company = "";
        Adress = "";
        Email = "";
        Country = "";
    }

    /// <summary>
    /// Arguments overwrite the empty defaults as given, so a null argument leaves that field null.
    /// </summary>
    public OwnerKeyInfo(string psFirstname, string psLastname, string psCompany, string psAdress, string psEmail, string psCountry)
    {
        Firstname = "";
        Lastname = "";
        Company = "";
        Adress = "";
        Email = "";
        Country = "";
        Firstname = psFirstname;
        Lastname = psLastname;
        Company = psCompany;
        Adress = psAdress;
        Email = psEmail;
        Country = psCountry;
    }
}
}
