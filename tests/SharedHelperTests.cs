/*
 * Exercises SharedHelper's ini reading and writing, and its URI check, on files in a fresh temp
 * folder for each test instance, which Dispose removes.
 */
namespace SimplDeploy.Tests
{
    using System;
    using System.IO;
    using Xunit;

    public class SharedHelperTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "simplDeploy-tests", Guid.NewGuid().ToString("N"));

        public SharedHelperTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, params string[] lines)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void TryReadParameterFromIni_FindsTheLineAndRefusesMissingOrBlank()
        {
            Assert.False(SharedHelper.TryReadParameterFromIni(Path.Combine(folder, "missing"), "rootUrl", out _));

            // Spaces around the key, the "=" and the value are trimmed. Lines without the key,
            // like the section header, are skipped.
            Assert.True(SharedHelper.TryReadParameterFromIni(WriteFile("spaces", "[ZoneTransfer]", "ReferrerUrl = https://example.org/ "), "ReferrerUrl", out var value));
            Assert.Equal("https://example.org/", value);

            // The key is matched regardless of case.
            Assert.True(SharedHelper.TryReadParameterFromIni(WriteFile("case", "ROOTURL=x"), "rootUrl", out value));
            Assert.Equal("x", value);

            // A value that is only whitespace counts as absent, so the call returns false.
            Assert.False(SharedHelper.TryReadParameterFromIni(WriteFile("blank", "rootUrl=  "), "rootUrl", out _));
        }

        [Fact]
        public void SetParameterForIni_ReplacesTheFirstMatchingLineOrAppends()
        {
            // Only the first matching line is replaced, here by a shorter one, and the second
            // rootUrl line stays as it was.
            var replaced = WriteFile("replaced", "a=1", "rootUrl=https://example.org/a/long/path/", "rootUrl=second");
            SharedHelper.SetParameterForIni(replaced, "rootUrl", "x");
            // The rewritten file has no trailing newline, even though WriteAllLines wrote one.
            Assert.Equal(string.Join(Environment.NewLine, "a=1", "rootUrl=x", "rootUrl=second"), File.ReadAllText(replaced));

            var appended = WriteFile("appended", "a=1");
            SharedHelper.SetParameterForIni(appended, "rootUrl", "x");
            // When no line matches, the key and value are appended as a new line.
            Assert.Equal(string.Join(Environment.NewLine, "a=1", "rootUrl=x"), File.ReadAllText(appended));
        }

        [Fact]
        public void IsWellFormedUri_AcceptsOnlyHttpAndHttps()
        {
            // A URL with a space passes when true is given, while an ftp scheme is refused.
            Assert.True(SharedHelper.IsWellFormedUri("https://example.org/my app/", true));
            Assert.False(SharedHelper.IsWellFormedUri("ftp://example.org/"));
        }
    }
}
