/*
 * Holds the application framework state. InitFramework takes the startup directory and config file
 * paths, deserializes the system, branding and user settings from XML, finds the licenses, loads
 * the language and feature files, and then calls Save to write the settings back. The settings
 * live in instance fields, while paths, language, features, licenses and the cursor sit in
 * thread-static fields, so each thread sees its own copies. Repository paths are built as startup
 * directory, then RepositorySubDir, then a subfolder name. CleanupFramework removes per-instance
 * temp directories named after GetInstanceID.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml.Serialization;
using NordaRa.Settings;
using NordaRa.GeneralTypes;
using NordaRa.Handlers;
using Microsoft.VisualBasic;

namespace NordaRa
{
	[Serializable()]
	public class Handler
	{
		public enum EventScriptType
		{
			DataAccess = 0,
			Empty = 1
		}

		/// <summary>
		/// These path fields are per thread, and a ThreadStatic initializer runs only once, so
		/// threads other than the one that ran the static initializers see null here, not the empty
		/// string.
		/// </summary>
		[ThreadStatic]
		private static string _ApplicationStartupPath = "";
		[ThreadStatic]
		private static string _SystemConfigPath = "";
		[ThreadStatic]
		private static string _ServerConfigPath = "";
		[ThreadStatic]
		private static string _BrandingConfigPath = "";
		/// <summary>
		/// On other threads this list starts as null for the same reason, because its initializer
		/// runs only once.
		/// </summary>
		[ThreadStatic]
		private static List<string> _CmdParameterList = new List<string>();

		[ThreadStatic]
		private static AssemblyInfo _AssemblyInfo = new AssemblyInfo();
		/// <summary>
		/// Creates the AssemblyInfo lazily because the ThreadStatic initializer above runs only
		/// once, which leaves the field null on every other thread.
		/// </summary>
		private static AssemblyInfo AssemblyInfoInstance => _AssemblyInfo ?? (_AssemblyInfo = new AssemblyInfo());
		[ThreadStatic]
		public static SystemInfo SystemInfo = new SystemInfo();

		/// <summary>
		/// InitFramework replaces these with the deserialized language and feature files, or with
		/// new empty objects when the files are missing.
		/// </summary>
		[ThreadStatic]
		public static Handlers.LanguageHandler LanguageHandler = new Handlers.LanguageHandler();
		[ThreadStatic]
		public static Settings.FeatureSettings FeatureHandler = new Settings.FeatureSettings();
		/// <summary>
		/// Assigned only by ReloadLicenseFiles during InitFramework, so they are null before it
		/// runs.
		/// </summary>
		[ThreadStatic]
		public static Handlers.ApplicationLicenseHandler ApplicationLicense;
		[ThreadStatic]
		public static Handlers.BrandingLicenseHandler BrandingLicense;
		[ThreadStatic]
		public static GeneralTypes.WaitCursor CursorHandler;
		/// <summary>
		/// Filled by InitFramework. Save and the path helpers dereference SystemSettings, so
		/// InitFramework must run before them.
		/// </summary>
		public Settings.UserSettings UserSettings;
		public Settings.SystemSettings SystemSettings;
		public Settings.BrandingSettings BrandingSettings;
		public Settings.SessionSettings SessionSettings = new Settings.SessionSettings();
		/// <summary>
		/// Subfolder names under &lt;startup&gt;\&lt;RepositorySubDir&gt; for the feature, language
		/// and image files.
		/// </summary>
		public const string RepositoryFeatureDir = "features";
		public const string RepositoryLanguageDir = "languages";
		public const string RepositoryImageDir = "images";
		[ThreadStatic]
		private static Guid _InstanceID = Guid.Empty;

		/// <summary>
		/// The ID is per thread: each thread creates its own Guid on its first call and keeps it,
		/// so GetInstanceTempDir can differ between threads.
		/// </summary>
		public static Guid GetInstanceID()
		{
			if (Handler._InstanceID == Guid.Empty)
			{
				Handler._InstanceID = Guid.NewGuid();
			}
			return Handler._InstanceID;
		}

		public string GetInstanceTempDir(bool CreateOnMissing = true)
		{
			// For a temp dir C:\Temp this gives C:\Temp\AE_<guid>. CleanupFramework matches the
			// same AE_ prefix. Passing false only computes the path and creates nothing.
			string lsTempDir = SystemSettings.ResolvedApplicationTempDir + @"\AE_" + GetInstanceID().ToString();
			if(CreateOnMissing && (!Directory.Exists(lsTempDir)))
			{
				Directory.CreateDirectory(lsTempDir);
			}
			return lsTempDir;
		}

		public static List<string> CmdParameterList
		{
			get
			{
			    return _CmdParameterList;
			}
			set
			{
			    _CmdParameterList = value;
			}
		}

        [GeneralTypes.MLCategory("Allgemein"), 
        DefaultValue(""),
        DisplayName("Erstellungsdatum")]
        public static string BuildDate => AssemblyInfoInstance.BuildDate;

        [GeneralTypes.MLCategory("Pfade"), 
        ReadOnly(false), 
        DefaultValue(""),
        DisplayName("Start-Verzeichnis")]
        public static string ApplicationStartupDir { get => _ApplicationStartupPath; set => _ApplicationStartupPath = value; }

        [GeneralTypes.MLCategory("Pfade"), 
        ReadOnly(false), 
        DefaultValue(""),
        DisplayName("Konfigurationsdatei")]
        public static string SystemConfigPath => _SystemConfigPath;

        [GeneralTypes.MLCategory("Pfade"), 
        ReadOnly(false), 
        DefaultValue(""),
        DisplayName("Serverkonfiguration")]
        public static string ServerConfigPath => _ServerConfigPath;

        [GeneralTypes.MLCategory("Pfade"), 
        ReadOnly(false), 
        DefaultValue(""),
        DisplayName("branding-Datei")]
        public static string BrandingConfigPath => _BrandingConfigPath;

        public static string Copyright => AssemblyInfoInstance.Copyright;
        public static string Company => AssemblyInfoInstance.Company;

        [GeneralTypes.MLCategory("Allgemein"), 
        DefaultValue("1.0"), 
        ReadOnly(true),
        DisplayName("Version")]
		public static string AppVersion
		{
			get
			{
				//the complete assembly version with major, minor, revision and build is not shown, 
				//but only the first three, since the build number is irrelevant for the user
				string s = AssemblyInfoInstance.Version;
				s = s.Substring(0, Strings.InStrRev(s, ".", -1, Microsoft.VisualBasic.CompareMethod.Binary) - 1);
			    // Adds a stage suffix such as " Beta". Other development stages add nothing.
			    switch (Customizing.DLLCustomPart.DevelopmentStage)
			    {
			        case Customizing.DLLCustomPart.DevelopmentStages.eAlpha:
			            s += " Alpha";
			            break;
			        case Customizing.DLLCustomPart.DevelopmentStages.eBeta:
			            s += " Beta";
			            break;
			        case Customizing.DLLCustomPart.DevelopmentStages.eReleaseCandidate:
			            s += " RC";
			            break;
			    }
			    return s;
			}
		}
		public static string MajorAppVersion
		{
			get
			{
				// For "2.3.1 Beta" the split gives "2", "3" and "1 Beta", so the result is "2.3".
				// AppVersion must therefore yield at least two dot-separated parts.
				string[] lsVersion = AppVersion.Split(System.Convert.ToChar("."), System.StringSplitOptions.None);
				return lsVersion[0] + "." + lsVersion[1];
			}
		}

		/// <summary>
		/// Returns the base names of the *.xml files in the repository languages folder, so
		/// "de.xml" becomes "de". InitFramework appends ".xml" to UserSettings.LanguageFile, so
		/// these names are the values that field holds. The list is empty when the folder is
		/// missing.
		/// </summary>
		public List<string> GetLanguageList()
		{
			List<string> loRList = new List<string>();
			if(Directory.Exists(ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\" + RepositoryLanguageDir))
			{
				foreach (string lsMLFn in Directory.GetFiles(ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\" + RepositoryLanguageDir, "*.xml", 
					SearchOption.TopDirectoryOnly))
				{
					loRList.Add(Path.GetFileNameWithoutExtension(lsMLFn));
				}
			}
			return loRList;
		}

		/// <summary>
		/// Works like GetLanguageList but reads the features folder, whose names match
		/// UserSettings.FeatureFile.
		/// </summary>
		public List<string> GetFeaturesList()
		{
			List<string> loRList = new List<string>();
			if(Directory.Exists(ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\" + RepositoryFeatureDir))
			{
				foreach (string lsMLFn in Directory.GetFiles(ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\" + RepositoryFeatureDir, "*.xml", 
					SearchOption.TopDirectoryOnly))
				{
					loRList.Add(Path.GetFileNameWithoutExtension(lsMLFn));
				}
			}
			return loRList;
		}

		/// <summary>
		/// Reads the named template from &lt;repository&gt;\scripting as UTF-8 and replaces every
		/// #FNAME# placeholder with psFNAME. It throws AppFrameException when the file is missing.
		/// </summary>
		public string GetEventFunctionTemplate(string psFNAME, 
			string psEventFunctioinTemplateName)
		{
			string lsFN = ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\scripting\" + 
				psEventFunctioinTemplateName;
			if (File.Exists(lsFN))
			{
				return File.ReadAllText(lsFN, Encoding.UTF8).Replace("#FNAME#", psFNAME);
			}
			else
			{
				throw new GeneralTypes.AppFrameException("Could not find file '" + lsFN + "'.");
			}
		}

		/// <summary>
		/// The same as GetEventFunctionTemplate, but with the fixed template
		/// Function_Drilldown.hvb.
		/// </summary>
		public string GetDrilldownFunctionTemplate(string psFNAME)
		{
			string sFN = ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\scripting\Function_Drilldown.hvb";
			if (File.Exists(sFN))
			{
				return File.ReadAllText(sFN, Encoding.UTF8).Replace("#FNAME#", psFNAME);
			}
			else
			{
				throw new GeneralTypes.AppFrameException("Could not find file '" + sFN + "'.");
			}
		}

		/// <summary>
		/// Writes UserSettings straight to UserConfig_v1_5.xml in the user dir, which is the file
		/// InitFramework reads. System, branding, language and feature settings go to *.xml.new
		/// files in the temp dir, not to the paths they were loaded from. Any I/O or serialization
		/// error propagates and leaves the files already written in place. Otherwise the result is
		/// true.
		/// </summary>
		public bool Save()
		{
			Directory.SetCurrentDirectory(ApplicationStartupDir);
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(UserSettings));
				using (StreamWriter streamW = new StreamWriter(SystemSettings.ResolvedUserDir + @"\UserConfig_v1_5.xml", false, Encoding.UTF8))
				{
					xmlS.Serialize(streamW, this.UserSettings);
					streamW.Close();
				}
			}
			catch
			{
				throw;
			}
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(SystemSettings));
				using (StreamWriter streamW = new StreamWriter(SystemSettings.ResolvedApplicationTempDir + @"\SystemConfig.xml.new", false, Encoding.UTF8))
				{
					xmlS.Serialize(streamW, this.SystemSettings);
					streamW.Close();
				}
			}
			catch
			{
				throw;
			}
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(BrandingSettings));
				using (StreamWriter streamW = new StreamWriter(SystemSettings.ResolvedApplicationTempDir + @"\BrandingConfig.xml.new", false, Encoding.UTF8))
				{
					xmlS.Serialize(streamW, this.BrandingSettings);
					streamW.Close();
				}
			}
			catch
			{
				throw;
			}
			// File names come from UserSettings, so LanguageFile "de" gives <temp>\de.xml.new.
			SaveLanguage(LanguageHandler, SystemSettings.ResolvedApplicationTempDir + @"\" + UserSettings.LanguageFile + ".xml.new");
			SaveFeatures(FeatureHandler,   SystemSettings.ResolvedApplicationTempDir + @"\" + UserSettings.FeatureFile + ".xml.new");
			return true;
		}
		
		/// <summary>
		/// Uses the first *.cbal file returned from the license dir, falls back to the startup dir,
		/// and throws AppFrameException when neither has one. The branding license path is fixed
		/// and is not checked for existence here.
		/// </summary>
		private void ReloadLicenseFiles()
		{
			string sLic = "";
			string[] aLic = Directory.GetFiles(SystemSettings.ResolvedApplicationLicenseDir, "*.cbal", SearchOption.TopDirectoryOnly);
			if (aLic.Length > 0)
			{
				sLic = aLic[0];
			}
			else
			{
				aLic = Directory.GetFiles(ApplicationStartupDir, "*.cbal", SearchOption.TopDirectoryOnly);
				if (aLic.Length > 0)
				{
					sLic = aLic[0];
				}
				else
				{
					throw new GeneralTypes.AppFrameException(
						"No app license could be found!", 
						String.Format("Please copy a valid license file with extension '.cbal' to directory '{0}'.", 
						this.SystemSettings.ApplicationLicenseDir));
				}
			}
			ApplicationLicense = new ApplicationLicenseHandler(sLic, Handler.LanguageHandler);
			BrandingLicense = new BrandingLicenseHandler(Handler.ApplicationStartupDir + @"\branding.cbbl");
		}

		/// <summary>
		/// Runs only when RegisterApplicationFileExtension is set, and configures a
		/// FileAssociationHandler from the branding settings.
		/// </summary>
		private void UpdateFileAssociation(string psApplicationFileSwitch = @"-F")
		{
			//Register File Extensions
			if (this.SystemSettings.RegisterApplicationFileExtension)
			{
				FileAssociationHandler loFA = new FileAssociationHandler();
				// Trims any dots and prepends exactly one, so both "abc" and "..abc" become
				// ".abc".
				loFA.Extension = "." + this.BrandingSettings.ApplicationsFileExtension.Trim(System.Convert.ToChar("."));
				loFA.FullName = this.BrandingSettings.ApplicationName;
				loFA.ProperName = this.BrandingSettings.ApplicationName + " - Datastore";
				loFA.IconPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\application.ico";
				// The open command quotes the executable and the file, for example
				// "C:\App\App.exe" -F "%1".
				loFA.AddCommand("open",
					"\"" + Assembly.GetExecutingAssembly().Location + "\" "
						+ psApplicationFileSwitch + " \"%1\"");
			}
		}

		/// <summary>
		/// Every step is wrapped in an empty catch, so cleanup failures are ignored and the method
		/// does not throw.
		/// </summary>
		public void CleanupFramework()
		{
			try
			{
				//remove instance temp directory
				if (Directory.Exists(GetInstanceTempDir(false)))
				{
					Directory.Delete(GetInstanceTempDir(false), true);
				}
			}
			catch
			{
			}
			try
			{
				//remove all temp dirs which are not used by any other instance
				foreach (string sDir in Directory.GetDirectories(SystemSettings.ResolvedApplicationTempDir, @"AE_*"))
				{
					try
					{
						if(Directory.Exists(sDir))
						{
							Directory.Move(sDir, sDir + "_remove");
						}
					}
					catch
					{
					}
				}
				// Deletes everything renamed above together with any *_remove directories left
				// over from earlier runs.
				foreach (string sDir in Directory.GetDirectories(SystemSettings.ResolvedApplicationTempDir, @"AE_*_remove"))
				{
					try
					{
						if(Directory.Exists(sDir))
						{
							Directory.Delete(sDir, true);
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The order matters: system settings supply RepositorySubDir and the user dir that the
		/// later steps need, and the user settings supply the language and feature file names. The
		/// method returns true or throws, and its final Save writes the loaded state back out.
		/// </summary>
		public bool InitFramework(string psApplicationStartupPath, string psSystemConfigPath, 
			string psBrandingConfigPath, bool pbShowSplash)
		{
			// A missing startup directory throws before any path field changes.
			if (Directory.Exists(psApplicationStartupPath))
			{
				_ApplicationStartupPath = psApplicationStartupPath;
				_SystemConfigPath = psSystemConfigPath;
				_BrandingConfigPath = psBrandingConfigPath;
			}
			else
			{
                throw new GeneralTypes.AppFrameException("Could not find directory '" + psApplicationStartupPath + "'!");
            }
			// Makes relative config paths such as psSystemConfigPath resolve against the startup
			// directory.
			Directory.SetCurrentDirectory(ApplicationStartupDir);
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(SystemSettings));
				StreamReader streamR = new StreamReader(SystemConfigPath, Encoding.UTF8);
				try
				{
					this.SystemSettings = (Settings.SystemSettings)xmlS.Deserialize(streamR);
				}
				finally
				{
					streamR.Close();
					streamR.Dispose();
					xmlS = null;
				}
			    var loErrors = new Dictionary<string, Exception>();
			    // A false result from CheckDirectories aborts initialization with a pointer to the
			    // system config file.
			    if (!this.SystemSettings.CheckDirectories(true, ref loErrors))
			    {
			        throw new GeneralTypes.AppFrameException("At least one of the required directories could not be found.",
			                                      "Please check file '" + _SystemConfigPath + "'.");
			    }
			    loErrors.Clear();
			    loErrors = null;
			}
			catch
			{
				throw;
			}
			try
			{
				//read branding settings
				XmlSerializer xmlS = new XmlSerializer(typeof(BrandingSettings));
				StreamReader streamR = new StreamReader(BrandingConfigPath, Encoding.UTF8);
				try
				{
					this.BrandingSettings = (Settings.BrandingSettings)xmlS.Deserialize(streamR);
				}
				finally
				{
					streamR.Close();
					streamR.Dispose();
					xmlS = null;
				}
				// Loads the branding images from <startup>\<RepositorySubDir>\images.
				this.BrandingSettings.LoadGraphics(ApplicationStartupDir + @"\" + SystemSettings.RepositorySubDir + @"\" + RepositoryImageDir);
			}
			catch
			{
				throw;
			}
			try
			{
				//read user config
				XmlSerializer xmlS = new XmlSerializer(typeof(UserSettings));
				StreamReader streamR = new StreamReader(SystemSettings.ResolvedUserDir + @"\UserConfig_v1_5.xml", Encoding.UTF8);
				try
				{
					this.UserSettings = (Settings.UserSettings)xmlS.Deserialize(streamR);
				}
				finally
				{
					streamR.Close();
					streamR.Dispose();
				}
				xmlS = null;
			}
			catch 
			{
				// Any failure reading the user config, such as a missing file or bad XML, falls
				// back to default UserSettings instead of aborting.
				this.UserSettings = new Settings.UserSettings();
			}
			// Empty language or feature names fall back to the defaults in the system settings.
			if(this.UserSettings.LanguageFile == "")
			{
				this.UserSettings.LanguageFile = this.SystemSettings.DefaultLanguageFile;
			}
			if(this.UserSettings.FeatureFile == "")
			{
				this.UserSettings.FeatureFile = this.SystemSettings.DefaultFeatureFile;
			}
			// Throws when no .cbal license exists, which stops initialization before the language
			// and features load.
			ReloadLicenseFiles();
			UpdateFileAssociation();

			// If <repository>\languages\<LanguageFile>.xml exists it is deserialized, and any read
			// error propagates out of InitFramework. Otherwise an empty LanguageHandler is used.
			if (File.Exists(ApplicationStartupDir + @"\" + this.SystemSettings.RepositorySubDir + @"\" + RepositoryLanguageDir + @"\" + UserSettings.LanguageFile + ".xml"))
			{
                LanguageHandler = LoadLanguage(
                    ApplicationStartupDir + @"\" + this.SystemSettings.RepositorySubDir + @"\" + RepositoryLanguageDir + @"\" +
                    UserSettings.LanguageFile + ".xml");
			}
			else
			{
				LanguageHandler = new Handlers.LanguageHandler();
			}
			if (File.Exists(ApplicationStartupDir + @"\" + this.SystemSettings.RepositorySubDir + @"\" + RepositoryFeatureDir + @"\" + UserSettings.FeatureFile + ".xml"))
			{
				FeatureHandler = LoadFeatures(
					ApplicationStartupDir + @"\" + this.SystemSettings.RepositorySubDir 
						+ @"\" + RepositoryFeatureDir + @"\" + UserSettings.FeatureFile + ".xml");
			}
			else
			{
				FeatureHandler = new Settings.FeatureSettings();
			}

			//Set WaitCursor for entire DLL
			Handler.CursorHandler = new WaitCursor(ApplicationStartupDir + @"\" + "Wait.ani");
			// Persists the result, so a defaulted user config is written to UserConfig_v1_5.xml on
			// the first run.
			this.Save();
			return true;
		}

		public string GetVersionInfoString()
		{
			string sRetVal = "";
			// Produces three CRLF-terminated lines, for example "App", "Version=2.3.1 Beta" and
			// "Build=<BuildDate>".
			sRetVal += this.BrandingSettings.ApplicationName + "\r\n";
			sRetVal += "Version=" + AppVersion + "\r\n";
			sRetVal += "Build=" + BuildDate + "\r\n";
			return sRetVal;
		}

		/// <summary>
		/// Overwrites psFilename with UTF-8 XML. Errors propagate, and the finally block closes the
		/// writer on both paths.
		/// </summary>
		static bool SaveLanguage(Handlers.LanguageHandler poMLHandler, string psFilename)
		{
			System.IO.StreamWriter loMLWriter = null;
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(Handlers.LanguageHandler));
				loMLWriter = new StreamWriter(psFilename, false, System.Text.Encoding.UTF8);
				xmlS.Serialize(loMLWriter, poMLHandler);
				loMLWriter.Close();
				return true;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (loMLWriter != null)
				{
					loMLWriter.Close();
				}
			}
		}

		static bool SaveFeatures(Settings.FeatureSettings poFeatureHandler, string psFilename)
		{
			StreamWriter loMLWriter = null;
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(FeatureSettings));
				loMLWriter = new StreamWriter(psFilename, false, System.Text.Encoding.UTF8);
				xmlS.Serialize(loMLWriter, poFeatureHandler);
				loMLWriter.Close();
				return true;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (loMLWriter != null)
				{   
					loMLWriter.Close();
				}
			}
		}

        /// <summary>
        /// Returns the deserialized handler. Open or parse errors propagate to the caller, and the
        /// reader is closed in finally.
        /// </summary>
        static Handlers.LanguageHandler LoadLanguage(string psFilename)
		{
			System.IO.StreamReader loMLReader = null;
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(Handlers.LanguageHandler));
				loMLReader = new StreamReader(psFilename, System.Text.Encoding.UTF8);
				Handlers.LanguageHandler loML = 
					(Handlers.LanguageHandler)xmlS.Deserialize(loMLReader);
				loMLReader.Close();
				loMLReader.Dispose();
				return loML;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (loMLReader != null)
				{   
					loMLReader.Close();
				}
			}
		}

		/// <summary>
		/// Same pattern as LoadLanguage, for FeatureSettings.
		/// </summary>
		static FeatureSettings LoadFeatures(string psFilename)
		{
			StreamReader loMLReader = null;
			try
			{
				XmlSerializer xmlS = new XmlSerializer(typeof(FeatureSettings));
				loMLReader = new StreamReader(psFilename, Encoding.UTF8);
				FeatureSettings loFeatureSettings = (FeatureSettings)xmlS.Deserialize(loMLReader);
				loMLReader.Close();
				loMLReader.Dispose();
				return loFeatureSettings;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (loMLReader != null)
				{   
					loMLReader.Close();
				}
			}
		}
    }
}
