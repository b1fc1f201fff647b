/*
 * Loads a license file, checks it, and gives the rest of the application access to its keys and
 * bindings. The constructor runs every check in a fixed order: file existence, loading, signature
 * checks, scope, expiry, then bindings. It throws AppFrameException with a localized message at
 * the first failure, so an instance is only created for a license that passes. Trial period,
 * expiry, description and the demo and command-line flags are cached in fields. Other members read
 * those fields or query the loaded license through GetKey and GetBinding, which fall back to a
 * default supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using dorlaVik;
using Microsoft.VisualBasic;
using NordaRa.GeneralTypes;

namespace NordaRa.Handlers;

/// <summary>
/// This class is needed for the License object. All License-Specific Stuff
/// can be found here.
/// </summary>
public class ApplicationLicenseHandler
{
    /// <summary>
    /// Set by the constructor, which throws if it cannot load. Every member that reads it therefore
    /// relies on construction having completed.
    /// </summary>
    LicenseFile? _moLicense;
    /// <summary>
    /// Start of the trial period. It is 1900-01-01 when the license cannot supply it, which makes
    /// elapsed days so large that any trial period counts as used up.
    /// </summary>
    DateTime _FirstStartDate;
    /// <summary>
    /// Trial length in days from the key License.TrialPeriod. A value of 0 or less means no trial
    /// limit applies in GetDaysLeft.
    /// </summary>
    long _TrialPeriod;
    /// <summary>
    /// 1900-01-01 serves as the "no expiry date" marker, and both the constructor and GetDaysLeft
    /// skip the expiry check for it.
    /// </summary>
    DateTime _ExpiryDate;
    bool _EnableCommandline;
    bool _EnableDemo;


    /// <summary>
    /// Reads a license key and defaults to false when the key is absent. The stored value must be a
    /// bool, or the cast throws.
    /// </summary>
    public bool MyPersonalBooleanExample
    {
        get { return (bool)GetKey("Application.MyPersonalBooleanExample", false); }
    }

    public string TrainingParticipants
    {
        get { return (string)GetKey("Training.Participants", ""); }
    }

    /// <summary>
    /// True only when the current user appears in the comma-separated DeveloperUsers binding. Both
    /// sides are lower-cased and trimmed, so a binding of "dev1, DEV2" matches a user "Dev2".
    /// </summary>
    public bool IsCurrentUserDeveloper
    {
        get
        {
            string username = GetCurrentUser().ToLower();
            string[] myBindings = ((string)GetBinding("DeveloperUsers", "")).Split(',');
            if (String.IsNullOrWhiteSpace(username))
            {
                return false;
            }
            username = username.Trim();
            // Blank entries from doubled or trailing commas are skipped, so an empty binding never
            // matches.
            foreach (string u in myBindings)
            {
                if (!String.IsNullOrWhiteSpace(u) && username.Equals(u.Trim().ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Path to the Application License file
    /// </summary>
    public string FilePath
    {
        get { return _msApplicationLicenseFile; }
    }

    /// <summary>
    /// Small string with all information on where the license is targeted
    /// to.
    /// </summary>
    public string GetLicenseInfoString
    {
        // Joins the non-empty identity bindings with ", ", in a fixed order, and puts the
        // description and a CRLF in front. For example, Company "X" and MachineName "PC1" give "X,
        // MachineName: PC1" when there is no description.
        get
        {
            List<string> sFacts = new List<string>();
            if ((string)GetBinding("Company", "") != "")
                sFacts.Add((string)GetBinding("Company", ""));
            if ((string)GetBinding("Name", "") != "")
                sFacts.Add((string)GetBinding("Name", ""));
            if ((string)GetBinding("WindowsUserName", "") != "")
                sFacts.Add("WindowsUser: " + (string)GetBinding("WindowsUserName", ""));
            if ((string)GetBinding("MachineName", "") != "")
                sFacts.Add("MachineName: " + (string)GetBinding("MachineName", ""));
            if ((string)GetBinding("Domain", "") != "")
                sFacts.Add("Domain: " + (string)GetBinding("Domain", ""));
            if ((string)GetBinding("MAC", "") != "")
                sFacts.Add("MAC: " + (string)GetBinding("MAC", ""));
            if ((string)GetBinding("DriveSignature", "") != "")
                sFacts.Add("Drive-ID: " + (string)GetBinding("DriveSignature", ""));
            // Interaction.IIf evaluates both branches before choosing, so Description() is called
            // even when it is blank.
            return (string)Interaction.IIf(Description().Trim() != "", Description().Trim() + "\r\n", "") + String.Join(", ", sFacts.ToArray());
        }
    }

    /// <summary>
    /// Return current license file path.
    /// </summary>
    public string GetLicenseFile()
    {
        return _msApplicationLicenseFile;
    }

    public DateTime GetCreatedAt()
    {
        return _moLicense.CreatedAt;
    }

    /// <summary>
    /// Copies the bindings into name/value pairs. Null entries, blank names and null values are
    /// left out, and names are trimmed.
    /// </summary>
    public List<System.Tuple<string, object>> GetLicenseBindings()
    {
        List<System.Tuple<string, object>> loList_out = new List<System.Tuple<string, object>>();
        List<LicenseBinding> loList = _moLicense.LicenseBindings;
        if (loList != null && loList.Count > 0)
        {
            foreach (LicenseBinding lo in loList)
            {
                if (lo is not null)
                {
                    string name = lo.Name;
                    if (name is not null && !String.IsNullOrWhiteSpace(name) && lo.Value is not null)
                    {
                        loList_out.Add(new System.Tuple<string, object>(name.Trim(), lo.Value));
                    }
                }
            }
        }
        return loList_out;
    }

    /// <summary>
    /// Same filtering as GetLicenseBindings, applied to the license keys.
    /// </summary>
    public List<System.Tuple<string, object>> GetLicenseKeys()
    {
        List<System.Tuple<string, object>> loList_out = new List<System.Tuple<string, object>>();
        List<LicenseKey> loList = _moLicense.LicenseKeys;
        if (loList != null && loList.Count > 0)
        {
            foreach (LicenseKey lo in loList)
            {
                if (lo is not null)
                {
                    string name = lo.Name;
                    if (name is not null && !String.IsNullOrWhiteSpace(name) && lo.Value is not null)
                    {
                        loList_out.Add(new System.Tuple<string, object>(name.Trim(), lo.Value));
                    }
                }
            }
        }
        return loList_out;
    }

    public DateTime ExpiryDate
    {
        get { return _ExpiryDate; }
    }

    /// <summary>
    /// Return the number of days the license is valid. The main criteria of this
    /// check is the date of expiration or the number of trial period days.
    /// </summary>
    public long GetDaysLeft()
    {
        // Starting sentinel. It is returned unchanged when there is neither an expiry date nor a
        // positive trial period.
        long remainingDaysOrLicensesOrSimilar = 99999999;
        if (!_ExpiryDate.Equals(new DateTime(1900, 1, 1)))
        {
            // The +1 counts the expiry day itself. A date 10 whole days ahead yields 11.
            remainingDaysOrLicensesOrSimilar = Math.Min(remainingDaysOrLicensesOrSimilar, Convert.ToInt64(DateAndTime.DateDiff(DateInterval.Day, DateTime.Now, _ExpiryDate, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1)) + 1);
        }
        if (_TrialPeriod > 0)
        {
            // Trial days minus days elapsed since first start. With a 30-day trial started 25 days
            // ago, this gives 5, and the smaller of the two limits wins.
            remainingDaysOrLicensesOrSimilar = Math.Min(remainingDaysOrLicensesOrSimilar, _TrialPeriod - Convert.ToInt64(DateAndTime.DateDiff(DateInterval.Day, _FirstStartDate, DateTime.Now, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1)));
        }
        // A negative result means a limit has already passed, and it is reported as 0.
        if (remainingDaysOrLicensesOrSimilar > 0)
        {
            return remainingDaysOrLicensesOrSimilar;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Easy accessor to license bindings
    /// </summary>
    public object GetBinding(string psName, object DefaultValue)
    {
        // Returns the stored value as is. Callers cast it, so its type must match what the caller
        // expects, not only the default's type.
        object result = DefaultValue;
        if (_moLicense.LicenseBindingExists(psName))
        {
            LicenseBinding? key = _moLicense.GetLicenseBinding(psName);
            if (key != null)
            {
                result = key.Value;
            }
            else
            {
                result = DefaultValue;
            }
        }
        else
        {
            result = DefaultValue;
        }
        return result;
    }

    /// <summary>
    /// Easy accessor to license keys
    /// </summary>
    object GetKey(string psName, object DefaultValue)
    {
        // Private counterpart of GetBinding for license keys. It falls back to the default both
        // when the key is missing and when the lookup returns null.
        object result = DefaultValue;
        if (_moLicense.LicenseKeyExists(psName))
        {
            LicenseKey? key = _moLicense.GetLicenseKey(psName);
            if (key != null)
            {
                result = key.Value;
            }
            else
            {
                result = DefaultValue;
            }
        }
        else
        {
            result = DefaultValue;
        }
        return result;
    }

    public bool IsDemo()
    {
        return _EnableDemo;
    }

    /// <summary>
    /// Single source of the key name. The constructor reads the command-line flag through this
    /// method.
    /// </summary>
    public string GetCommandLineEnabledKey()
    {
        return "Application.EnableCommandLine";
    }

    public bool IsCommandLineEnabled()
    {
        return _EnableCommandline;
    }

    public string Description()
    {
        return _Description;
    }

    string _msApplicationLicenseFile = "";
    string _Description = "";

    /// <summary>
    /// The checks run in this order and each one throws on failure, so the later steps can rely on
    /// the license being loaded and signed.
    /// </summary>
    public ApplicationLicenseHandler(string psLicenseFile, LanguageHandler langHandler)
    {
        _msApplicationLicenseFile = psLicenseFile;
        if (!File.Exists(psLicenseFile))
        {
            throw new AppFrameException(
                String.Format(
                    langHandler.AllText.Messages.Errors.T1_LicenseFileNotFound,
                    psLicenseFile));
        }
        try
        {
            // Any exception inside this try, including the AppFrameExceptions thrown for a failed
            // check, is rewrapped by the catch below as a load error. The original message is
            // embedded in its text.
            _moLicense = LicenseFile.Load(psLicenseFile);
            if (!_moLicense.VerifySignature(
                    Customizing.DLLCustomPart.PublicVendorKey))
            {
                throw new AppFrameException(
                    String.Format(
                        langHandler.AllText.Messages.Errors.T1_LicenseInvalidFile,
                        psLicenseFile));
            }

            // Verifies file signatures relative to the application startup directory. The trailing
            // backslash forms the base path handed to the license.
            if (!_moLicense.VerifyFileSignatures(Handler.ApplicationStartupDir + @"\",
                                                    Customizing.DLLCustomPart.PublicVendorKey))
            {
                throw new AppFrameException(
                    String.Format(
                        langHandler.AllText.Messages.Errors.T1_LicenseInvalidFileSignature,
                        psLicenseFile));
            }
            if (!_moLicense.LicenseKeyExists("License.Scope"))
            {
                throw new AppFrameException(
                    String.Format(
                        langHandler.AllText.Messages.Errors.T1_LicenseInvalidScope,
                        psLicenseFile));
            }
            else if ((_moLicense.GetLicenseKey("License.Scope").Value is not string licenseScope)
                     || ((licenseScope != "hfp auditAnalyzer") && (licenseScope != "hfp openAnalyzerX")))
            {
                throw new AppFrameException(
                    String.Format(
                        langHandler.AllText.Messages.Errors.T1_LicenseInvalidScope2,
                        psLicenseFile,
                        "hfp auditAnalyzer"));
            }
        }
        catch (Exception ex)
        {
            throw new AppFrameException(
                String.Format(
                    langHandler.AllText.Messages.Errors.T1_LicenseLoadError,
                    ex.Message),
                psLicenseFile, ex);
        }
        try
        {
            // Trial period started always on first demo run of application
            _FirstStartDate = _moLicense.GetFirstStartupDate();
        }
        catch
        {
            // Fallback when the license cannot report a first start date.
            _FirstStartDate = DateAndTime.DateSerial(1900, 1, 1);
        }
        _TrialPeriod = Convert.ToInt64(GetKey("License.TrialPeriod", 0));
        // Expiry is read with a null default, so the cast relies on the key being present with a
        // DateTime value.
        _ExpiryDate = (DateTime)GetKey("License.ExpiryDate", null);
        _Description = (string)GetKey("License.Description", "");
        _EnableDemo = (bool)GetKey("Application.EnableDemo", false);
        if (_ExpiryDate != new DateTime(1900, 1, 1))
        {
            // An expiry date earlier than the current time rejects the license. The 1900-01-01
            // marker bypasses this check.
            if (_ExpiryDate < DateTime.Now)
            {
                throw new AppFrameException(
                    String.Format(
                        langHandler.AllText.Messages.Errors.T1_LicenseExpired,
                        _ExpiryDate.ToString("D")));
            }
        }
        _EnableCommandline = (bool)GetKey(GetCommandLineEnabledKey(), false);
        // When the binding check fails, the constructor always throws. It uses the more specific
        // user message if the current user is not listed in any WindowsUserName binding, and the
        // general binding failure otherwise.
        if (!_moLicense.CheckBindings())
        {
            List<string> loBindingList = new List<string>();
            foreach (var b in _moLicense.LicenseBindings)
            {
                // Flattens each binding to "Name=value" text, the format CheckBindingsForUserName
                // parses.
                loBindingList.Add(b.Name + "=" + Convert.ToString(b.Value));
            }
            string foundUser = GetCurrentUser();
            if (!CheckBindingsForUserName(loBindingList, foundUser))
            {
                throw new AppFrameException(
                        String.Format(
                            langHandler.AllText.Messages.Errors.T2_WindowsUserNotInLicenseBinding,
                            foundUser,
                            psLicenseFile));
            }
            throw new AppFrameException(
                                    String.Format(
                                        langHandler.AllText.Messages.Errors.T1_LicenseBindingCheckFailed,
                                        psLicenseFile));
        }
    }

    /// <summary>
    /// Turns "Name=value" entries into display lines: a blank line, "Name:", then the value with
    /// commas normalized. For example, "MAC=aa ,bb" becomes "", "MAC:", "aa, bb".
    /// </summary>
    List<string> GetBindingContentsReadable(List<string> loBindingList)
    {
        List<string> loList = new List<string>();
        if (loBindingList != null && loBindingList.Count > 0)
        {
            foreach (string v in loBindingList)
            {
                var t = v;
                if (!String.IsNullOrEmpty(t))
                {
                    // Do not add ConcurrentUser as this 
                    // cannot be shwon to user and it will
                    // lead to confusion
                    if (!t.Trim().StartsWith("ConcurrentUser="))
                    {
                        // Captures the leading run of non-space characters up to '=' as the key.
                        // Entries without such a prefix are dropped.
                        var opPattern = new Regex(@"^(\S+=)");
                        var comPattern = new Regex(@"\s*,\s*");
                        if (opPattern.IsMatch(t))
                        {
                            var ma = opPattern.Match(t);
                            if (ma.Groups.Count > 1)
                            {
                                string key = ma.Groups[1].Value;
                                // Replace removes every occurrence of the key text, not only the
                                // prefix.
                                t = t.Replace(key, "").Trim();
                                if (comPattern.IsMatch(t))
                                {
                                    t = comPattern.Replace(t, ", ").Trim();
                                }
                                loList.Add("");
                                loList.Add(key.Replace("=", "") + ":");
                                loList.Add(t);
                            }
                        }
                    }
                }
            }
        }
        return loList;
    }

    /// <summary>
    /// Case-insensitive search for the user in comma-separated WindowsUserName bindings.
    /// "WindowsUserName=userA, userB" matches "USERB". An empty list or an empty user returns
    /// false.
    /// </summary>
    bool CheckBindingsForUserName(List<string> loBindingList, string lookforUser)
    {
        if (loBindingList != null && loBindingList.Count > 0 && !String.IsNullOrEmpty(lookforUser))
        {
            foreach (string v in loBindingList)
            {
                if (!String.IsNullOrEmpty(v))
                {
                    if (v.Trim().StartsWith("WindowsUserName="))
                    {
                        string[] users;
                        // RemoveEmptyEntries drops blanks from doubled commas, and each remaining
                        // name is trimmed before the comparison.
                        users = v.Trim().Replace("WindowsUserName=", "").Trim().Split(",", StringSplitOptions.RemoveEmptyEntries);
                        if (users.Length != 0)
                        {
                            foreach (string user in users)
                            {
                                if (!String.IsNullOrEmpty(user))
                                {
                                    if (user.Trim().ToUpper().Equals(lookforUser.Trim().ToUpper()))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Delegates to the loaded license. Both the developer check and the binding error message use
    /// this name.
    /// </summary>
    public string GetCurrentUser()
    {
        return _moLicense.GetCurrentUserName();
    }
}
