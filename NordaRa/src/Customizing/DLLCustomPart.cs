/*
 * Holds two process-wide values: a development stage that each thread keeps separately, and a
 * built-in vendor public key in the RSAKeyValue XML form, published through PublicVendorKey.
 */
using System;

namespace NordaRa.Customizing
{
    public class DLLCustomPart
    {
        /// <summary>
        /// With ThreadStatic, each thread has its own copy, so setting the stage on one thread
        /// leaves others unchanged. The initializer runs only once, but eAlpha is 0, the default,
        /// so every thread starts at eAlpha.
        /// </summary>
        [ThreadStatic] public static DevelopmentStages DevelopmentStage = DevelopmentStages.eAlpha;
        public enum DevelopmentStages
        {
            eAlpha,
            eBeta,
            eReleaseCandidate,
            eRelease = 99

        }
        /// <summary>
        /// PublicVendorKey copies this reference when the type initializes, so later assigning
        /// either field does not change the other.
        /// </summary>
        private static string _msPublicKey = "<RSAKeyValue><Modulus>oaumWDVr2qzX2Ln0SP13zL/1HkD27D4kiI7b2IDhIwod1GLbALzalFdXurV3OsdikcN6t0dHVd3LeTcBqHPx9OtSbF73saGklYwiAbgjpW+eQ6oJw4l/deRKR15ZmDyEbV07E1ud/SoBp5G06oGi5VEozJsj02YnwQgBkOiS55eGJXnpi7DHbPgiRDuj406SATOXuTUH029nM3TfzshjnVR+5IuM8aEgv4Ged1lgsE1aXThm8J4/kcjjamHM62CTosLBorob0RTZXbT0SE/r9x87Li3JkIzQElv/JncLkBChY5shyXWlOq9I7lPkd9LNn0ygOBqrGLCdB7gTGoEWDDPG2pnjC5Z6SHrssE/MXo+6atVs8vwgy3oO0nf8rb6w04iNP8lTBmnOOb8kQz1KO4tdr4PY7wecfECPgicTseJdQXKS1tWNDM2+VPXhFGDyrp5q8uRUqfe8ne9A3CaZZtA4bedtFlOQEOw1KQThrfck8MBFdWBgndWexdZkEMx4/XwNfJ+7N13sCBALi4aWnf+1LQHQ6Cdosqzu+vcrJMxCUcqkBJ/4cLAvYQNipa3EwtimnwhWMAdF7mxuUPiPK0JJu+YaQj5senrdqT2uMxnnrw19Dna2oMVP3ThZViBNLBiiGoGDAgUc/X52oMJri4LsR2ccpS4o0OOx0V8sKP0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// The built-in key, the same on every thread; it is not replaced at run time.
        /// </summary>
        public static string PublicVendorKey = _msPublicKey;
    }
}
