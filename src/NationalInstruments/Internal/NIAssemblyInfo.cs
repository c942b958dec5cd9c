namespace NationalInstruments.Internal {
    using System;
    
    
    /// <summary>
    ///AssemblyInfo code to be referenced by .NET assemblies
    ///</summary>
    internal class NIAssemblyInfo {
        
        /// <summary>
        ///Version for Assembly strong naming. Must be of the form Major.Minor.Build.0
        ///</summary>
        public const string Version = "25.0.0.0";
        
        /// <summary>
        ///This version string is displayed in various GUI versions and is the idealized version string - not having 4 version components will be valid.
        ///A GUI version does not conform to SemVer.
        ///Note that some tooling will truncate Fourth or later version components. e.g. 17.9.0-beta.23554.9 -> 17.9.0-beta.23554 
        ///Note also that the quad version is subject to normalization - for instance, versions of the form 00017.20002.0  will be normalized to  317.1020.0
        ///</summary>
        public const string ReadableFileVersion = "25.5.0f622";
        
        /// <summary>
        ///The full 4-term numeric GUID-friendly version - A.B.C.D where all ABCD are integral numbers.
        ///Normalization: 1) 'A' is the year with century.  So 17 would be converted to 2017, and 1018 would be converted to 3018
        ///A file will reference itself by this version
        ///</summary>
        public const string FileVersion = "25.5.0.49774";
        
        /// <summary>
        ///Non-assembly-consumable version-information/descriptive string, ideal for readmes, documentation, published website.
        ///</summary>
        public const string ProductVersion = "2025 Q3";
        
        public const int FileBuildYear = 2025;
        
        public NIAssemblyInfo() {
        }
    }
}
