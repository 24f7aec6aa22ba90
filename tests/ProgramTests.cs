/*
 * Runs the package end to end and checks what it extracts, what it prints and which rootUrl it
 * stores beside its exe. Each test instance gets a fresh root folder under the system temp path,
 * which Dispose deletes. RunPackage copies the built package into a subfolder and starts it there.
 * Only the help test calls Main in process, with console output captured. Stream paths are written
 * before a run to seed a stored value or a zone identifier, and they are read back afterwards.
 */
namespace SimplDeploy.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// Runs the package as a user does: a copy of the build output started with mono in its own
    /// folder, with its own temp folder and no standard input.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string BracketedFolder = "[https!!!example.org!updates]";
        /// <summary>
        /// A new Guid per test instance keeps each test's package folders and extracted output
        /// apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "simplDeploy-tests", Guid.NewGuid().ToString("N"));
        private readonly string temp;

        public ProgramTests()
        {
            // Passed to the package as TMPDIR, so its extraction lands under root and is deleted
            // along with it.
            temp = Path.Combine(root, "temp");
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Creates the package's folder, so a stream can be written before the package runs.
        /// </summary>
        private string PackageFolder(string folder)
        {
            return Directory.CreateDirectory(Path.Combine(root, folder)).FullName;
        }

        private string Stream(string folder, string name)
        {
            // A stream is addressed as the package exe name followed by the stream name, and here
            // it is read and written as an ordinary file next to the exe.
            return Path.Combine(PackageFolder(folder), Constants.SimplDeployPackageExe + name);
        }

        private string RunPackage(string folder, params string[] args)
        {
            var directory = PackageFolder(folder);
            // File.Copy without overwrite throws if the file already exists, so each folder can be
            // run only once per test.
            foreach (var file in new[] { Constants.SimplDeployPackageExe, Constants.SimplDeployPackageExe + ".config", "libkernel32.so", "libuser32.so", "libshell32.so" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(directory, file));
            }
            var startInfo = new ProcessStartInfo("mono", Constants.SimplDeployPackageExe + string.Concat(args.Select(a => " \"" + a + "\"")))
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Path.GetTempPath in the package follows TMPDIR, which points extraction at this
            // test's temp folder.
            startInfo.EnvironmentVariables["TMPDIR"] = temp;
            using (var process = Process.Start(startInfo))
            {
                // With input closed, a console read in the package returns at once instead of
                // blocking the test.
                process.StandardInput.Close();
                // Output is read to its end before WaitForExit, so a full output pipe cannot stall
                // the child process.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Help_PrintsTheSwitchesAndExtractsNothing()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(new[] { "/?" });
            }
            finally
            {
                Console.SetOut(console);
            }
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The first word of each line, plus its space, must be exactly these four switches in
            // this order. For example, "/u ..." becomes "/u ". A line without a space gives "" and
            // fails the comparison.
            Assert.Equal(new[] { "/u ", "/b ", "/s ", "/rootUrl " }, lines.Select(l => l.Substring(0, l.IndexOf(' ') + 1)));
        }

        [Fact]
        public void Install_ExtractsTheSixFilesAndWaitsForMayorWithB()
        {
            var output = RunPackage("package", "/b", "/s");

            // Exactly one extraction folder must exist under the package's folder in temp.
            var directory = Assert.Single(Directory.GetDirectories(Path.Combine(temp, Constants.SimplDeployFolderName)));
            var expected = new[]
            {
                Constants.SimplDeployManifestFileName, Constants.SimplDeployCoreFileName, Constants.MicrosoftWin32RegistryDll, Constants.SystemDrawingCommonDll,
                Constants.SimplDeployMayorExe, Constants.SimplDeployMayorExeConfig, Constants.SimplDeployPackageExe
            };
            // Both lists are sorted, so the order GetFiles returns does not matter.
            Assert.Equal(expected.OrderBy(f => f), Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("with arguments '/b /s'" + Environment.NewLine + $"Package successfully extracted to '{directory}'. Mayor has been launched.", output);
        }

        [Fact]
        public void Install_AnyFailureEndsInAMessageAndExtractsNothing()
        {
            // Seeds the stored stream with two rootUrl lines, and this run is expected to end in
            // the exception message.
            File.WriteAllLines(Stream(BracketedFolder, Constants.SimplDeployAlternateDataStream), new[] { "rootUrl=https://a.example/", "rootUrl=https://b.example/" });

            var output = RunPackage(BracketedFolder);

            Assert.Contains("An exception occured: ", output);
            Assert.EndsWith("Hit enter to leave this mess ..." + Environment.NewLine, output);
            // Nothing is extracted when the run fails.
            Assert.False(Directory.Exists(Path.Combine(temp, Constants.SimplDeployFolderName)));
        }

        [Fact]
        public void RootUrl_ArgumentOverwritesTheStoredValue()
        {
            File.WriteAllText(Stream("package", Constants.SimplDeployAlternateDataStream), "rootUrl=https://old.example/");

            RunPackage("package", "/rootUrl=https://example.org/my app/");

            // The space is encoded as %20, and the stored file ends up holding just this one line.
            Assert.Equal("rootUrl=https://example.org/my%20app/", File.ReadAllText(Stream("package", Constants.SimplDeployAlternateDataStream)));
        }

        [Fact]
        public void RootUrl_ComesFromABracketedFolderName()
        {
            RunPackage(BracketedFolder);

            Assert.Equal("rootUrl=https://example.org/updates/", File.ReadAllText(Stream(BracketedFolder, Constants.SimplDeployAlternateDataStream)));
        }

        [Fact]
        public void RootUrl_ComesFromTheBrowsersReferrerUrl()
        {
            // Written in the form browsers use for a zone identifier, with ReferrerUrl as the
            // source.
            File.WriteAllLines(Stream("package", Constants.ZoneIdentifierAlternateDataStream), new[] { "[ZoneTransfer]", "ZoneId=3", "ReferrerUrl=https://example.org/downloads/" });

            RunPackage("package");

            Assert.Equal("rootUrl=https://example.org/downloads/", File.ReadAllText(Stream("package", Constants.SimplDeployAlternateDataStream)));
        }

        [Fact]
        public void RootUrl_FallbackLeavesAStoredValue()
        {
            File.WriteAllText(Stream(BracketedFolder, Constants.SimplDeployAlternateDataStream), "rootUrl=https://old.example/");

            RunPackage(BracketedFolder);

            // The bracketed folder name does not replace a value that is already stored, but the
            // /rootUrl argument does.
            Assert.Equal("rootUrl=https://old.example/", File.ReadAllText(Stream(BracketedFolder, Constants.SimplDeployAlternateDataStream)));
        }
    }
}
