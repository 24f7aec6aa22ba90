/*
 * Self-extracting launcher. It records a root URL in an alternate data stream of its own
 * executable. It then copies itself and a fixed set of embedded resources into a fresh temp folder
 * and starts the extracted Mayor executable with the original arguments. The root URL comes, in
 * order of preference, from a /rootUrl= argument, from a bracketed URL in the executable's path,
 * or from ReferrerUrl in the Zone.Identifier stream. Any exception is shown in a console that
 * waits for Enter, and /? prints help instead.
 */
namespace SimplDeploy
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Exceptions;
    using Runtime.InteropServices;

    public class Program
    {
        public static void Main(string[] args)
        {
            // Switches are matched case-insensitively but as whole arguments, so "/?" must stand
            // alone.
            if (ContainsSwitch(args, "/?"))
            {
                OutputHelp();
                return;
            }
            NormalLaunch(args);
        }

        private static void OutputHelp()
        {
            // Shows a console first so the help text is visible even when the process starts
            // without one.
            ConsoleMonkey.ShowConsole();
            Console.WriteLine("/u for uninstall");
            Console.WriteLine("/b for silent background install (in this mode the package does not exit until installation is done)");
            Console.WriteLine("/s start package after install (additional option for background install)");
            Console.WriteLine("/rootUrl pass root url for installation of universal package, if not known otherwise or needs to be overridden | example: /rootUrl=https://myapp.com/downloadupdateshere/");
        }

        private static void NormalLaunch(string[] args)
        {
            try
            {
                ExtractAndRun(args);
            }
            catch (Exception exception)
            {
                ConsoleMonkey.ShowConsole();
                Console.WriteLine("An exception occured: " + exception.Message);
                Console.WriteLine("Hit enter to leave this mess ...");
                // Blocks until Enter so the error stays on screen before the process exits.
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Written beside the package copy. WriteResourceToFile prefixes each name with the
        /// namespace, so each must be embedded as "SimplDeploy.&lt;name&gt;".
        /// </summary>
        private static readonly string[] ResourceFiles = new[]
        {
            Constants.SimplDeployManifestFileName,
            Constants.SimplDeployCoreFileName,
            Constants.MicrosoftWin32RegistryDll,
            Constants.SystemDrawingCommonDll,
            Constants.SimplDeployMayorExe,
            Constants.SimplDeployMayorExeConfig
        };

        private static void ExtractAndRun(string[] args)
        {
            // The fallback keeps the path non-null. With it, the later File.Copy has no real
            // source and throws, and NormalLaunch reports that.
            var packageExeFilePath = System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "UNKNOWN ENTRY ASSEMBLY LOCATION";
            // Writes to the stream of the running executable, not of the copy made below.
            CreateAdditionalDataStreamForRootUrlIfPossible(args, packageExeFilePath);

            // Each run gets its own folder, named by a new GUID in "N" format (32 hex digits, no
            // hyphens).
            var directory = Path.Combine(Path.GetTempPath(), "simplDeploy", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);

            // The copy gets the fixed name simplDeploy-package.exe. Copying without overwrite is
            // fine because the folder was just created.
            File.Copy(packageExeFilePath, Path.Combine(directory, Constants.SimplDeployPackageExe));

            foreach (var file in ResourceFiles)
            {
                WriteResourceToFile(file, directory);
            }

            // The arguments are re-joined with single spaces and passed on, including /u, /b, /s
            // and /rootUrl=. Process.Start may return null, hence the null-conditional below.
            var process = Process.Start(Path.Combine(directory, Constants.SimplDeployMayorExe), string.Join(" ", args));
            // With /b the launcher waits for Mayor to exit. Without it, the launcher returns right
            // after starting Mayor.
            if (ContainsSwitch(args, "/b"))
            {
                process?.WaitForExit();
            }
            Console.WriteLine($"Package successfully extracted to '{directory}'. Mayor has been launched.");
        }

        private static void CreateAdditionalDataStreamForRootUrlIfPossible(string[] args, string packageExeFilePath)
        {
            var simplDeployAlternateDataStream = $"{packageExeFilePath}{Constants.SimplDeployAlternateDataStream}";
            var zoneIdentifierAlternateDataStream = $"{packageExeFilePath}{Constants.ZoneIdentifierAlternateDataStream}";

            // The checks run in priority order and each assigns the shared rootUrl. Only the first
            // source that succeeds is saved.
            if (TryGetArgValue(args, Constants.SimplDeployRootUrlParameterName, out string rootUrl))
            {
                // An explicit argument overwrites any stored value. The other sources only fill
                // the stream when it has no rootUrl yet.
                SaveRootUrlToAdditionalDataStreamIfNotExists(true);
            }
            else if (CouldGetRootUrlFromFileName())
            {
                SaveRootUrlToAdditionalDataStreamIfNotExists();
            }
            else if (CouldReadRootUrlFromZoneIdentifierFile())
            {
                SaveRootUrlToAdditionalDataStreamIfNotExists();
            }

            // Local functions share the captured rootUrl and the two stream paths.
            void SaveRootUrlToAdditionalDataStreamIfNotExists(bool force = false)
            {
                if (!force && IsAdsAlreadyPresent())
                {
                    return;
                }
                // The URL is escaped before storing, so a space becomes %20 unless the URL already
                // contains a '%'.
                SharedHelper.SetParameterForIni(simplDeployAlternateDataStream, Constants.SimplDeployRootUrlParameterName, rootUrl.EscapeUri());
            }

            bool IsAdsAlreadyPresent()
            {
                // Counts as present only when the stream holds a rootUrl line with a non-blank
                // value.
                return SharedHelper.TryReadParameterFromIni(simplDeployAlternateDataStream, Constants.SimplDeployRootUrlParameterName, out _);
            }

            bool CouldReadRootUrlFromZoneIdentifierFile()
            {
                // ReferrerUrl is used as read, without the well-formedness check the file-name
                // source applies.
                return SharedHelper.TryReadParameterFromIni(zoneIdentifierAlternateDataStream, Constants.ZoneIdentifierReferrerUrlParameterName, out rootUrl);
            }

            bool CouldGetRootUrlFromFileName()
            {
                const string downloadUrlStart = "[";
                const string downloadUrlEnd = "]";

                var downloadUrlStartIndex = packageExeFilePath.IndexOf(downloadUrlStart, StringComparison.Ordinal);
                var downloadUrlEndIndex = packageExeFilePath.IndexOf(downloadUrlEnd, StringComparison.Ordinal);
                // Uses the first '[' and first ']' anywhere in the full path, folders included,
                // and needs '[' before ']'.
                if (downloadUrlStartIndex == -1 || downloadUrlEndIndex == -1 || downloadUrlStartIndex > downloadUrlEndIndex)
                {
                    return false;
                }
                var url = packageExeFilePath.Substring(downloadUrlStartIndex + 1, downloadUrlEndIndex - downloadUrlStartIndex - 1);

                foreach (var replacement in Constants.SupportedRootUrl.All
                    .Select(p => new Tuple<string, string>(p.EscapeNameForFileSystem(), p)).ToArray()
                    .Where(replacement => url.StartsWith(replacement.Item1)))
                {
                    url = replacement.Item2 + url.Substring(replacement.Item1.Length);
                }

                rootUrl = url.Replace("!", "/").AppendSlashIfNotExists();
                // Without a scheme, for example "myapp.com/x/", this fails. The value stays in
                // rootUrl until the Zone.Identifier read overwrites it.
                return SharedHelper.IsWellFormedUri(rootUrl, true);
            }
        }

        private static bool TryGetArgValue(IEnumerable<string> args, string parameterName, out string value)
        {
            parameterName = "/" + parameterName + "=";

            if (!ContainsSwitch(args, parameterName, out value, true))
            {
                return false;
            }
            value = value.Substring(parameterName.Length);
            return true;
        }

        private static bool ContainsSwitch(IEnumerable<string> args, string swt)
        {
            return ContainsSwitch(args, swt, out _, false);
        }

        private static bool ContainsSwitch(IEnumerable<string> args, string swt, out string value, bool startsWith)
        {
            // In startsWith mode the whole matching argument is returned so the caller can strip
            // the prefix. Otherwise the argument must equal the switch.
            value = args.FirstOrDefault(a => startsWith ? a.StartsWith(swt, StringComparison.CurrentCultureIgnoreCase) : string.Equals(a, swt, StringComparison.CurrentCultureIgnoreCase));
            return value != null;
        }

        private static void WriteResourceToFile(string fileName, string directory)
        {
            var resourceName = typeof(Program).Namespace + "." + fileName;
            var fullName = Path.Combine(directory, fileName);
            // A missing resource makes the stream null and throws. The output file is already
            // created by then and stays empty.
            using (var input = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (var output = new FileStream(fullName, FileMode.Create, FileAccess.Write))
            {
                (input ?? throw new SimplDeployException("Embedded-Resource '" + resourceName + "' not found.")).CopyTo(output);
            }
        }
    }
}
