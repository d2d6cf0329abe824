/*
 * Compile-time constants holding product, assembly and branding text.
 */
namespace Quamenia
{
    internal static class Properties
    {
        public const string ProductName = "FDMon";
        public const string CompanyNameShort = "Quamenia";
        public const string CompanyNameLong = "Quamenia";
        public const string CompanyCopyright = "© 2019 Quamenia.";
        public const string CompanySplash = "© 2019 Quamenia.";
        /// <summary>
        /// CompanyContact and CompanyTrademarks are empty strings.
        /// </summary>
        public const string CompanyContact = "";
        public const string CompanyTrademarks = "";
        public const string CompanyUrl = "http://www.quamenia.example/";

        /// <summary>
        /// AssemblyVersion, Version and VersionComma hold the same value, so a version change must
        /// update all three.
        /// </summary>
        public const string AssemblyVersion = "1.0.57.0";
        public const string AssemblyDescription = "File Director Log Monitor";

        public const string UIAssemblyName = "File Director Monitor";
        public const string UIProductName = "FDMon";

        public const string Version = "1.0.57.0";

        public const string VersionComma = "1.0.57.0";
    }
}
