/*
 * Validates a branding license file in the constructor and exposes its binding values. The file
 * must exist, its own signature and the application directory's file signatures must verify
 * against the vendor public key, its License.Scope key must equal "Branding", and its bindings
 * must pass CheckBindings. These checks run in order, and the first failure throws
 * AppFrameException. After construction, GetBinding reads named binding values and falls back to a
 * caller-supplied default.
 */
using OACustomization = NordaRa.Customizing;
using System.Collections.Generic;
using dorlaVik;

namespace NordaRa.Handlers
{
	public class BrandingLicenseHandler
	{
		/*************************************************************************/
		private LicenseFile _moLicense;
		private string _msBrandingLicenseFile = "";
		/*************************************************************************/
		public BrandingLicenseHandler(string psLicenseFile)
		{
			_msBrandingLicenseFile = psLicenseFile;

			if (System.IO.File.Exists(psLicenseFile) == false)
			{
				throw new GeneralTypes.AppFrameException("Branding license '" + psLicenseFile + "' not found!");
			}
			_moLicense = LicenseFile.Load(psLicenseFile);

			// Signatur wird verifiziert
			if (_moLicense.VerifySignature(OACustomization.DLLCustomPart.PublicVendorKey) == false)
			{
				throw new GeneralTypes.AppFrameException("Invalid branding license file '" + psLicenseFile + "'!");
			}

			// alle files im Anwendungsverzeichnis integritätsprüfen
			if (_moLicense.VerifyFileSignatures(Handler.ApplicationStartupDir + "\\", OACustomization.DLLCustomPart.PublicVendorKey) == false)
			{
				throw new GeneralTypes.AppFrameException("Invalid branding signature in '" + psLicenseFile + "'!");
			}

			// Es muss eine Branding-Lizenz sein
			if (_moLicense.LicenseKeyExists("License.Scope") == false)
			{
				throw new GeneralTypes.AppFrameException("Invalid license!");
			}
			// The key value is cast to string, so a value of another type throws
			// InvalidCastException rather than the scope error.
			if ((string)_moLicense.GetLicenseKey("License.Scope").Value != "Branding")
			{
				throw new GeneralTypes.AppFrameException("Invalid license scope!");
			}

			// prüfen ob die Bindings zählen und dann Lizenz als gültig ansehen
			if (_moLicense.CheckBindings() == false)
			{
				List<string> laBindings = new List<string>();
				foreach (LicenseBinding loBinding in _moLicense.LicenseBindings)
				{
					// Each binding is listed as name=value, so two bindings give a message such as
					// "Invalid bindings (A=1, B=2) in file '...'".
					laBindings.Add(loBinding.Name + "=" + System.Convert.ToString(loBinding.Value));
				}

				throw new GeneralTypes.AppFrameException("Invalid bindings (" + string.Join(", ", laBindings.ToArray()) + ") in file '" + psLicenseFile + "'");
			}
		}
		/*************************************************************************/
		public object GetBinding(string psName, object DefaultValue)
		{
			// The default is returned when the binding is absent or the lookup yields null.
			// Otherwise the binding's Value is returned, which may itself be null.
			object oReturnValue = DefaultValue;

			// prüfen, ob das Binding existiert und dann auslesen
			if (this._moLicense.LicenseBindingExists(psName) == true)
			{
				oReturnValue = this._moLicense.GetLicenseBinding(psName);
				if (oReturnValue != null)
				{
					oReturnValue = ((LicenseBinding)oReturnValue).Value;
				}
				else
				{
					oReturnValue = DefaultValue;
				}
			}
			else
			{
				oReturnValue = DefaultValue;
			}

			return oReturnValue;
		}
		/*************************************************************************/
	}
}
