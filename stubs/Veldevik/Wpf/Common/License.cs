// Stand-in for the Veldevik component licence check (Veldevik.Common.License.ComponentLicenseManager; not in this
// commit). Like a licence-server stand-in it always refuses: there is no licence here.
using System;

namespace Veldevik.Common.License
{
    public static class ComponentLicenseManager
    {
        public static void ValidateLicense(Type type, object instance)
        {
            throw new InvalidOperationException($"No valid licence for component '{type?.FullName}'.");
        }
    }
}
