/*
 * Represents a signed license: typed keys, signatures of files on disk and bindings to a user,
 * machine, domain, network adapter or disk, plus identifiers and a creation time. Save and ToXml
 * build a text from keys, file signatures and bindings, sign it with a VendorKey and serialize the
 * whole object to XML. Load and LoadFromXmlString read it back without checking anything. CheckAll
 * then verifies the license signature, tests the bindings against the running machine and verifies
 * every listed file, stopping at the first stage that fails.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices;
using System.Management;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Linq;

namespace dorlaVik
{
[Serializable()]
public class LicenseFile
{

    private Guid moVendorKeyGuid;
    private Guid moGuid;
    private DateTime moCreatedAt;
    private List<LicenseKey> moKeyList;
    private List<FileSignature> moFileList;
    private string msSignature;
    private List<LicenseBinding> moBindings;
    private int moLicenseFileVersion;
    private HashHandler moHashHandler;

    /// <summary>
    /// Names of the binding checks that failed in the last CheckBindings run, kept sorted and
    /// without duplicates.
    /// </summary>
    private SortedSet<string> moBindingErrors;
    [XmlIgnore()]
    public SortedSet<string> BindingCheckErrors {
        get {
            return moBindingErrors;
        }
    }
    // nur für XML -Serialisierung
    protected LicenseFile()
    {
        // Both CreateNew and the XML serializer go through this constructor, so the lists always
        // exist. The version stays 0 unless set afterwards, which selects the XML-based signed
        // text in GetSignatureContent.
        moKeyList = new List<LicenseKey>();
        moFileList = new List<FileSignature>();
        moBindings = new List<LicenseBinding>();
        moLicenseFileVersion = 0;
        moHashHandler = new HashHandler();
        moBindingErrors = new SortedSet<string>();
    }

    /// <summary>
    /// New licenses get version 1, which selects the "Name=Value," signed text; with false the Guid
    /// stays Guid.Empty until the caller sets it.
    /// </summary>
    public static LicenseFile CreateNew(bool AutoLicenseGuid = true)
    {

        var oLic = new LicenseFile();

        oLic.moCreatedAt = System.DateTime.Now;
        oLic.LicenseFileVersion = 1;

        if (AutoLicenseGuid == true) {
            oLic.Guid = System.Guid.NewGuid();
        }

        return oLic;
    }

    public int LicenseFileVersion
    {
        get
        {
            return moLicenseFileVersion;
        }
        set
        {
            moLicenseFileVersion = value;
        }
    }

    public DateTime CreatedAt
    {
        get
        {
            return moCreatedAt;
        }
        set
        {
            moCreatedAt = value;
        }
    }

    public Guid Guid
    {
        get
        {
            return moGuid;
        }
        set
        {
            moGuid = value;
        }
    }

    public Guid VendorKeyGuid
    {
        get
        {
            return moVendorKeyGuid;
        }
        set
        {
            moVendorKeyGuid = value;
        }
    }

    public List<LicenseKey> LicenseKeys
    {
        get
        {
            return moKeyList;
        }
        set
        {
            moKeyList = value;
        }
    }

    public List<FileSignature> FileSignatures
    {
        get
        {
            return moFileList;
        }
        set
        {
            moFileList = value;
        }
    }

    public List<LicenseBinding> LicenseBindings
    {
        get
        {
            return moBindings;
        }
        set
        {
            moBindings = value;
        }
    }

    public string Signature
    {
        get
        {
            return msSignature;
        }
        // Write-once: a value is taken only while no signature is stored, so deserialization can
        // set it but later assignments are ignored; ToXml and Save write the field directly
        // instead.
        set
        {
            if (string.IsNullOrEmpty(msSignature)) {
                msSignature = value;
            }
        }
    }

    /// <summary>
    /// Recomputes the signed text from the current keys, file list and bindings, so the result
    /// reflects the contents now held, not those at signing time.
    /// </summary>
    public bool VerifySignature(string psPublicKey)
    {

        var oVerifyer = new VerifyHandler();
        bool bRet = oVerifyer.VerifySignature(this.GetSignatureContent(), msSignature, psPublicKey);

        return bRet;
    }

    public bool VerifySignature(VendorKey poOwnerKey)
    {

        bool bRet = poOwnerKey.VerifySignature(this.GetSignatureContent(), msSignature);

        return bRet;
    }

    /// <summary>
    /// Compares upper-cased names, so "maxusers" finds "MaxUsers"; the first match wins and null
    /// means none. A null psName throws because ToUpper is called on it.
    /// </summary>
    public LicenseKey GetLicenseKey(string psName)
    {

        foreach (LicenseKey oKey in moKeyList) {
            if (Operators.CompareString(oKey.Name.ToUpper(), psName.ToUpper(), false) == 0) {
                return oKey;
            }
        }

        return null;
    }

    public bool LicenseKeyExists(string psName)
    {
        foreach (LicenseKey oKey in moKeyList) {
            if (Operators.CompareString(oKey.Name.ToUpper(), psName.ToUpper(), false) == 0) {
                return true;
            }
        }

        return false;
    }

    public bool LicenseBindingExists(string psName)
    {
        foreach (LicenseBinding oBind in moBindings) {
            if (Operators.CompareString(oBind.Name.ToUpper(), psName.ToUpper(), false) == 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same case-insensitive first-match rule as GetLicenseKey; the check methods below always call
    /// LicenseBindingExists first, so null never reaches them.
    /// </summary>
    public LicenseBinding GetLicenseBinding(string psName)
    {
        foreach (LicenseBinding oBinds in moBindings) {
            if (Operators.CompareString(oBinds.Name.ToUpper(), psName.ToUpper(), false) == 0) {

                return oBinds;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops at the first file that fails and passes on an empty list; a file that cannot be read
    /// throws instead of returning false.
    /// </summary>
    public bool VerifyFileSignatures(string psBasePath, VendorKey poOwnerKey)
    {
        foreach (FileSignature oSign in moFileList) {
            if (oSign.Verifiy(psBasePath, poOwnerKey) == false) {
                return false;
            }
        }

        return true;
    }

    public bool VerifyFileSignatures(string psBasePath, string psPublicKey)
    {
        foreach (FileSignature oSign in moFileList) {
            if (oSign.Verifiy(psBasePath, psPublicKey) == false) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Errors are cleared first and all five checks run even after one fails, so BindingCheckErrors
    /// lists every failed check; each check passes when its binding is absent.
    /// </summary>
    public bool CheckBindings()
    {
        bool bRet = true;
        this.moBindingErrors.Clear();

        if (!this.CheckWinUser())
            bRet = false;
        if (!this.CheckMAC())
            bRet = false;
        if (!this.CheckMachineName())
            bRet = false;
        if (!this.CheckDomain())
            bRet = false;
        if (!this.CheckHardDriveID())
            bRet = false;

        return bRet;
    }

    private bool CheckWinUser()
    {
        bool bRet =false;

        if (this.LicenseBindingExists("WindowsUserName")) {
            // The binding holds a comma-separated list, upper-cased here and compared entry by
            // entry without trimming, so "ALICE,BOB" matches user bob while an entry " BOB" would
            // not.
            var msLogin = Conversions.ToString(NewLateBinding.LateGet(this.GetLicenseBinding("WindowsUserName").Value, null, "ToUpper", new object[] { }, null, null, null));
            var oLogins = msLogin.Split(",");

            string msActLogin = GetCurrentUserName();
            foreach (string msLogins in oLogins) {
                if (Operators.CompareString(msActLogin, msLogins, false) == 0) {
                    bRet = true;
                    break;
                }
            }
        } else {
            bRet = true; // kein expliziter user gegeben!
        }

        if (bRet == false)
            moBindingErrors.Add("CheckWinUser");

        return bRet;
    }

    private OSPlatform GetOSPlatform()
    {
        // Return the appropriate System.Runtime.InteropServices.OSPlatform value
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return OSPlatform.Windows;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return OSPlatform.Linux;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return OSPlatform.OSX;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
            return OSPlatform.FreeBSD;

        // Something strange. Let's assume we are on Windows shall we..
        return OSPlatform.Windows;
    }

    /// <summary>
    /// IndexOf returns -1 when there is no backslash, so the whole name is kept: "CORP\anna" gives
    /// "ANNA", and "anna" also gives "ANNA".
    /// </summary>
    private string GetWindowsUserName(string input){
        // Get rid of the domain.    E.g. "DOMAIN\User" -> "USER"
        if (!string.IsNullOrEmpty(input)) 
            return input.Substring(input.IndexOf(@"\") + 1).ToUpper();

        return input; // as is
    }

    private string GetLinuxUserName(string input){
        // always uppercase
        if (!string.IsNullOrEmpty(input)) 
            return input.ToUpper();

        return input; // as is
    }

    /// <summary>
    /// Produces the upper-case form that CheckWinUser compares against; a blank
    /// Environment.UserName yields a fixed placeholder that matches only if a binding lists it
    /// literally.
    /// </summary>
    public string GetCurrentUserName(){
        string sRet = System.Environment.UserName;
        OSPlatform oPlatform = GetOSPlatform();

        if(!string.IsNullOrWhiteSpace(sRet)) {
            if (oPlatform == OSPlatform.Windows)
                return GetWindowsUserName(sRet);
            else if (oPlatform == OSPlatform.Linux)
                return GetLinuxUserName(sRet);
            else
                return sRet.ToUpper();
        } else {
            return "_!UNKNOWN_USER!_";
        }
    }

    private bool CheckMachineName()
    {
        bool bRet = false;

        if (this.LicenseBindingExists("MachineName")) {
            // Same list rule as the user check, compared with Environment.MachineName in upper
            // case.
            var msMachine = Conversions.ToString(NewLateBinding.LateGet(this.GetLicenseBinding("MachineName").Value, null, "ToUpper", new object[] { }, null, null, null));
            var oMachines = msMachine.Split(",");

            var msActMachine = Environment.MachineName.ToUpper();
            foreach (string msMachines in oMachines) {
                if (Operators.CompareString(msActMachine, msMachines, false) == 0) {

                    bRet = true;
                    break;
                }
            }
        } else {

            bRet = true; // kein expliziter Name gegeben!
        }

        if (bRet == false)
            moBindingErrors.Add("CheckMachineName");

        return bRet;
    }

    private bool CheckDomain()
    {
        bool bRet = false;

        if (this.LicenseBindingExists("Domain")) {
            // Same list rule again, compared with Environment.UserDomainName in upper case.
            var msDomain = Conversions.ToString(NewLateBinding.LateGet(this.GetLicenseBinding("Domain").Value, null, "ToUpper", new object[] { }, null, null, null));
            var oDomains = msDomain.Split(",");

            var msActDomain = Environment.UserDomainName.ToUpper();
            foreach (string msDomains in oDomains) {
                if (Operators.CompareString(msActDomain, msDomains, false) == 0) {

                    bRet = true;
                    break;
                }
            }
        } else {

            bRet = true; // kein explizite Domain bzw Ausschluss gegeben!
        }

        if (bRet == false)
            moBindingErrors.Add("CheckDomain");

        return bRet;
    }


    private bool CheckMAC()
    {
        bool bRet = false;

        if (this.LicenseBindingExists("MAC")) {
            bRet = false;

            var msMAC = Conversions.ToString(NewLateBinding.LateGet(this.GetLicenseBinding("MAC").Value, null, "ToUpper", new object[] { }, null, null, null));
            var oMACs = msMAC.Split(",");

            // Reads adapters through the WMI class Win32_NetworkAdapterConfiguration, which exists
            // only on Windows.
            var oMc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = oMc.GetInstances();

            var srLocalMACs = new List<string>();
            // The negated character class removes every character not listed, such as the colons
            // in "00:1A:2B:3C:4D:5E", leaving "001A2B3C4D5E" for both local and licensed
            // addresses.
            var sFilter = "[^0-9,^A-F/i]";

            // Create Array of local MAC Adresses
            foreach (var oObj in moc) {
                if (oObj["MacAddress"] != null)
                    srLocalMACs.Add(Regex.Replace(oObj["MacAddress"].ToString(), sFilter, "").ToUpper());
            }

            // Vergleiche die Arrays 
            foreach (string msLocalMACs in srLocalMACs) {
                foreach (string msMACs in oMACs) {
                    if (Operators.CompareString(msLocalMACs, Regex.Replace(msMACs, sFilter, ""), false) == 0) {

                        bRet = true;
                        break;
                    }

                    if (bRet == true)
                        break;
                }
            }
        } else {

            bRet = true; // keine expliziten MACs angegeben bzw Ausschluss gegeben!
        }

        if (bRet == false)
            moBindingErrors.Add("CheckMAC");

        return bRet;
    }

    private bool CheckHardDriveID()
    {
        bool bRet = false;

        if (this.LicenseBindingExists("DriveSignature")) {
            
            bRet = false;
            // Try to read the two drive signature components from binding
            string msDrive = Conversions.ToString(NewLateBinding.LateGet(this.GetLicenseBinding("DriveSignature").Value, null, "ToUpper", new object[] { }, null, null, null));
            //DriveSignature as "Serial1,Serial2". Each Serial corresponds to the ManagementObjectSearcher value SERIALNUMBER OR SIGNATURE
            // the drive can have one serial or two serials or serial of both "lines" in disk manager. If a disk has both serial lines equal
            // Therefore cross search is used to validate the buildin hard disk on different PC's or
            // same PC in case bios has change or disk is plugged in a different motherboard
            var oSerialIDsToCheck = msDrive.Split(",",StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);
            HashSet<string> hsSerialIDsToCheck = new HashSet<string>();
            // Exactly two entries are required after empty parts are dropped and spaces trimmed,
            // so "A" or "A,B,C" fails at once without reading any disk; equal entries collapse to
            // one in the set.
            if(oSerialIDsToCheck.Length == 2){//if not length==2 something wrong and security check fails
              if(!string.IsNullOrWhiteSpace(oSerialIDsToCheck[0]))
                hsSerialIDsToCheck.Add(oSerialIDsToCheck[0].Trim().ToUpper());
              if(!string.IsNullOrWhiteSpace(oSerialIDsToCheck[1]))
                hsSerialIDsToCheck.Add(oSerialIDsToCheck[1].Trim().ToUpper());
            } else {
              moBindingErrors.Add("CheckHardDriveID");
              bRet = false;
              return bRet;
            }

            if(hsSerialIDsToCheck.Count==0){
              moBindingErrors.Add("CheckHardDriveID");
              bRet = false;
              return bRet;
            }

            //get all ids of disks
            var dmclGetHardDiskOfThisPC = new System.Management.ManagementClass("Win32_DiskDrive");
            // Disks are read through the WMI class Win32_DiskDrive, which exists only on Windows.
            ManagementObjectCollection colInstancesOfDisks = dmclGetHardDiskOfThisPC.GetInstances();
            foreach (var oDiskOfThisPCObj in colInstancesOfDisks) {

                string msSerialNumber = string.Empty;
                string msSignature = string.Empty;

                var oManagementObject = (ManagementObject)oDiskOfThisPCObj;

                //Iterate over each diskinformation of this disk that is available in ManagementObjectSearcher
                //to find SERIALNUMBER and/or SIGNATURE
                int iSerialsToCheckCountOfHardDiskOfThisPC = hsSerialIDsToCheck.Count;//number of serials still to find on this disk
                // Property names are trimmed and upper-cased before comparing, so only
                // SERIALNUMBER and SIGNATURE are picked up, whatever their casing.
                foreach (PropertyData oDiskInfo in oManagementObject.Properties) {

                    //ensure TRIM & UPPER on all
                    if(!string.IsNullOrWhiteSpace(oDiskInfo.Name)){
                        string sProperyName = oDiskInfo.Name.Trim().ToUpper();

                        if (sProperyName.Equals("SERIALNUMBER") && oDiskInfo.Value!=null) {
                            msSerialNumber = oDiskInfo.Value.ToString();
                            if(!string.IsNullOrWhiteSpace(msSerialNumber))
                            msSerialNumber = msSerialNumber.Trim().ToUpper();
                        }

                        if (sProperyName.Equals("SIGNATURE") && oDiskInfo.Value!=null) {
                            msSignature = oDiskInfo.Value.ToString();
                            if(!string.IsNullOrWhiteSpace(msSignature))
                            msSignature = msSignature.Trim().ToUpper();
                        }
                    }
                }

                // Each of this disk's two values found in the set lowers the counter, and the disk
                // matches at zero, so all licensed values must be on one disk. Example: "ABC,1234"
                // passes on a disk with serial ABC and signature 1234 (2 to 0) but not when they
                // sit on two disks; "ABC,ABC" needs only one of them (1 to 0).
                if (!string.IsNullOrWhiteSpace(msSerialNumber) && hsSerialIDsToCheck.Contains(msSerialNumber)) 
                    iSerialsToCheckCountOfHardDiskOfThisPC--;
                if (!string.IsNullOrWhiteSpace(msSignature) && hsSerialIDsToCheck.Contains(msSignature)) 
                    iSerialsToCheckCountOfHardDiskOfThisPC--;

                if(iSerialsToCheckCountOfHardDiskOfThisPC<=0) {
                    bRet = true;
                    break;
                }
            }
        } else {
            bRet = true; // keine expliziten IDs angegeben bzw Ausschluss gegeben!
        }

        if (bRet == false)
            moBindingErrors.Add("CheckHardDriveID");

        return bRet;
    }

    /// <summary>
    /// Stages run in order and stop at the first failure, so when the license signature fails
    /// CheckBindings does not run and BindingCheckErrors keeps the previous result. Returns true
    /// only when all three pass; file read errors propagate as exceptions.
    /// </summary>
    public bool CheckAll(VendorKey poOwnerKey, string psBasePath)
    {
        bool bRet = true;

        if (!this.VerifySignature(poOwnerKey)) {
            bRet = false;
        } else if (!this.CheckBindings()) {
            bRet = false;
        } else if (!this.VerifyFileSignatures(psBasePath, poOwnerKey)) {
            bRet = false;
        }

        return bRet;
    }

    /// <summary>
    /// Same order and stopping rule as the VendorKey overload, with every verification done against
    /// the public key string.
    /// </summary>
    public bool CheckAll(string psPublicKey, string psBasePath)
    {
        bool bRet = true;

        if (this.VerifySignature(psPublicKey) == false) {
            bRet = false;
        } else if (this.CheckBindings() == false) {
            bRet = false;
        } else if (this.VerifyFileSignatures(psBasePath, psPublicKey) == false) {
            bRet = false;
        }

        return bRet;
    }

    /// <summary>
    /// Records the key's Guid and re-signs the current contents before serializing, so the output
    /// carries a signature over what it holds; CreatedAt is left unchanged.
    /// </summary>
    public string ToXml(VendorKey poVendorKey)
    {
        var oSerialHandler = new XmlSerilizationHandler<LicenseFile>();

        this.moVendorKeyGuid = poVendorKey.Guid;
        this.msSignature = this.CreateLicenseSignature(poVendorKey);

        return oSerialHandler.SerializeToString(this);
    }

    /// <summary>
    /// Like ToXml, but also resets CreatedAt to now. CreatedAt and the Guids are not part of the
    /// signed text, so changing them leaves the signature valid.
    /// </summary>
    public void Save(string psFilename, VendorKey poVendorKey)
    {

        var oSerialHandler = new XmlSerilizationHandler<LicenseFile>();

        this.moVendorKeyGuid = poVendorKey.Guid;
        this.moCreatedAt = DateTime.Now;
        this.msSignature = this.CreateLicenseSignature(poVendorKey);

        oSerialHandler.SerializeToFile(psFilename, this);
    }

    /// <summary>
    /// Returns the license as read and unverified; call CheckAll or the verify methods before
    /// relying on its contents.
    /// </summary>
    public static LicenseFile Load(string psFilename)
    {
        var oSerialHandler = new XmlSerilizationHandler<LicenseFile>();
        return oSerialHandler.LoadFromFile(psFilename);
    }

    public static LicenseFile LoadFromXmlString(string psXML)
    {
        var oSerialHandler = new XmlSerilizationHandler<LicenseFile>();
        return oSerialHandler.LoadFromString(psXML);
    }

    private string CreateLicenseSignature(VendorKey poVendorKey)
    {
        return poVendorKey.CreateSignature(GetSignatureContent());
    }

    /// <summary>
    /// Version 0 signs the XML of the three lists. Any other version signs "Name=Value," pairs of
    /// keys, then files, then bindings, in list order. Example: key Users=5, file a.dll with
    /// signature S and binding MachineName=PC1 give "Users=5,a.dll=S,MachineName=PC1,". Reordering
    /// a list or changing how a value prints changes this text, so existing signatures stop
    /// matching.
    /// </summary>
    private string GetSignatureContent()
    {
        string msRet = "";


        if (LicenseFileVersion == 0) {
            msRet = MeToStringOld();
        } else {

            foreach (LicenseKey moKey in moKeyList) {

                if (moKey is LicenseKeyDateTime) {
                    // Dates use a fixed day.month.year pattern with 24-hour time to whole seconds;
                    // other key types use their own ToString, so a null value would throw here.
                    msRet += moKey.Name + "=" + Conversions.ToDate(moKey.Value).ToString("dd.MM.yyyy HH:mm:ss") + ",";
                } else {
                    msRet += moKey.Name + "=" + moKey.Value.ToString() + ",";
                }
            }

            foreach (FileSignature oSign in moFileList) {
                msRet += oSign.Filename + "=" + oSign.SignatureValue + ",";
            }

            foreach (LicenseBinding oBinds in moBindings)
                msRet = Conversions.ToString(msRet + oBinds.Name + "=" + oBinds.Value + ",");
        }

        return msRet;
    }

    private string MeToStringOld()
    {
        string msRet = "";

        // Each list is serialized as its own XML document and the three are concatenated.
        var mKeySerializer = new XmlSerilizationHandler<List<LicenseKey>>();
        var oFileSerializer = new XmlSerilizationHandler<List<FileSignature>>();
        var oBindSerializer = new XmlSerilizationHandler<List<LicenseBinding>>();

        msRet += mKeySerializer.SerializeToString(moKeyList);
        msRet += oFileSerializer.SerializeToString(moFileList);
        msRet += oBindSerializer.SerializeToString(moBindings);

        // Rewrites every occurrence of the two namespace declarations into xsi-first order, so the
        // text does not depend on the order in which the serializer emits them.
        msRet = Strings.Replace(msRet, "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", 1, -1, CompareMethod.Binary);
        return msRet;
    }

    /// <summary>
    /// Returns the first-startup date kept by RegistryHandler. When none is stored yet, the current
    /// time is stored and returned, so later calls return that same moment.
    /// </summary>
    public DateTime GetFirstStartupDate()
    {
        var oRegCheck = new RegistryHandler();
        var msDateString = oRegCheck.GetFirstStartupDate();

        if (Information.IsNothing(msDateString)) {
            var dtDate = DateAndTime.Now;
            oRegCheck.SetFirstStartupDate(dtDate);

            return dtDate;
        } else {
            return Conversions.ToDate(msDateString);
        }
    }
}
}
