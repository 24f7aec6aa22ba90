/*
 * Central string constants: file and folder names, embedded resource names, alternate data stream
 * suffixes, parameter names and the element and attribute names of MSBuild and AssemblyInfo files.
 * Everything is a compile-time const except SupportedRootUrl.All and ExpirationDate, which are
 * initialised when the type is first used.
 */
namespace SimplDeploy
{
    using System.Collections.Generic;

    public static class Constants
    {
        /// <summary>
        /// Root URL scheme prefixes the program accepts. IsWellFormedUri requires a URL to start
        /// with one of them, and the file-name parser maps their file-system-safe forms back to
        /// these.
        /// </summary>
        public static class SupportedRootUrl
        {
            public const string Http = "http://";
            public const string Https = "https://";
            /// <summary>
            /// Holds both prefixes, http first. The order does not decide a match because neither
            /// escaped form is a prefix of the other.
            /// </summary>
            public static readonly IEnumerable<string> All = new[]
            {
                Http, Https
            };
        }

        public const string SimplDeployEnvironmentVariable = "SIMPLDEPLOY";
        public const string PackagesFolderName = "packages";
        public const string PackagerFolderName = "packager";
        public const string SimplDeployFolderName = "simplDeploy";
        public const string SimplDeployFileExtension = ".simpl.deploy";
        public const string SimplDeployPackageSuffix = "simplDeploy-package";
        public const string SimplDeployMayorExe = "simplDeploy.Mayor.exe";
        public const string SimplDeployMayorExeConfig = "simplDeploy.Mayor.exe.config";
        public const string SimplDeployMayorLog = "simplDeploy.Mayor.log";
        public const string SimplDeployCoreFileName = "simplDeploy.Core.dll";
        public const string MicrosoftWin32RegistryDll = "Microsoft.Win32.Registry.dll";
        public const string SystemDrawingCommonDll = "System.Drawing.Common.dll";
        public const string SimplDeployPackageExe = "simplDeploy-package.exe";
        public const string SimplDeployManifestFileName = "simplDeploy-manifest.xml";
        public const string IconProviderExe = "IconProvider.exe";
        public const string AssemblyInfoRelativePath = @"Properties\AssemblyInfo.cs";
        public const string PackageTemplateProjectFolder = "simplDeploy.PackageTemplate";
        public const string PackageTemplateProjectFile = "simplDeploy.PackageTemplate.csproj";
        public const string PackageTemplateProjectZip = "simplDeploy.PackageTemplate.zip";
        public const string Furniture = "furniture";
        /// <summary>
        /// Appended directly to an executable's full path, this names an NTFS alternate data stream
        /// on that file, for example "C:\x\pkg.exe:SIMPLDEPLOY". The stream holds name=value lines.
        /// </summary>
        public const string SimplDeployAlternateDataStream = ":SIMPLDEPLOY";
        public const string SimplDeployRootUrlParameterName = "rootUrl";
        /// <summary>
        /// Appended to a file path, this names the stream Windows attaches to downloaded files. It
        /// is read in INI form.
        /// </summary>
        public const string ZoneIdentifierAlternateDataStream = ":Zone.Identifier";
        /// <summary>
        /// Key inside Zone.Identifier whose value is taken as a fallback root URL.
        /// </summary>
        public const string ZoneIdentifierReferrerUrlParameterName = "ReferrerUrl";
        public const string UpdateSwitch = "/update";

        /// <summary>
        /// Static readonly, so it is evaluated once at type initialisation and holds the moment the
        /// class was first touched, not a fixed date.
        /// </summary>
        public static readonly System.DateTime ExpirationDate = System.DateTime.Now;

        public class Paths
        {
            /// <summary>
            /// Absolute, machine-specific path. Nothing here checks that the file exists.
            /// </summary>
            public const string SigningTool = @"C:\Program Files (x86)\Microsoft SDKs\ClickOnce\SignTool\signtool.exe";
        }

        public class AssemblyInfoAttributes
        {
            /// <summary>
            /// nameof makes each value equal to its own identifier text, so AssemblyTitle is
            /// "AssemblyTitle".
            /// </summary>
            public const string AssemblyTitle = nameof(AssemblyTitle);
            public const string AssemblyCompany = nameof(AssemblyCompany);
            public const string AssemblyProduct = nameof(AssemblyProduct);
            public const string AssemblyVersion = nameof(AssemblyVersion);
            public const string AssemblyFileVersion = nameof(AssemblyFileVersion);
            public const string AssemblyCopyright = nameof(AssemblyCopyright);
            public const string Guid = nameof(Guid);
        }

        public class ProjectFileElements
        {
            /// <summary>
            /// Attribute on the root element of an MSBuild project file. Its presence marks an
            /// SDK-style project, which carries version and company data in the separately listed
            /// SdkStylePropertyGroupElements.
            /// </summary>
            public const string SdkAttribute = "Sdk";
            public const string PropertyGroup = nameof(PropertyGroup);

            public class PropertyGroupElements
            {
                public const string ProjectGuid = nameof(ProjectGuid);
                public const string AssemblyName = nameof(AssemblyName);
                public const string ApplicationIcon = nameof(ApplicationIcon);
                public const string OutputPath = nameof(OutputPath);
            }

            public class SdkStylePropertyGroupElements
            {
                public const string AssemblyVersion = nameof(AssemblyVersion);
                public const string Product = nameof(Product);
                public const string Company = nameof(Company);
            }

            public class PropertyGroupAttributes
            {
                public const string Condition = "Condition";
            }
        }
    }
}
