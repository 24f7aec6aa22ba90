/*
 * Checks that ConsoleMonkey.CommandLineToArgs splits a command line the way the expected arrays
 * show, including null and whitespace-only input.
 */
namespace SimplDeploy.Tests
{
    using Runtime.InteropServices;
    using Xunit;

    public class ConsoleMonkeyTests
    {
        [Fact]
        public void CommandLineToArgs_SplitsByWindowsRules()
        {
            var args = ConsoleMonkey.CommandLineToArgs("setup.exe \"C:\\Program Files\\App\" /rootUrl=\\\"x\\\" a\\\\b");

            Assert.Equal(new[] { "setup.exe", "C:\\Program Files\\App", "/rootUrl=\"x\"", "a\\\\b" }, args);
        }

        [Fact]
        public void CommandLineToArgs_NullGivesNoArgumentsAndWhitespaceItself()
        {
            Assert.Empty(ConsoleMonkey.CommandLineToArgs(null));
            // A whitespace-only line comes back as one unchanged argument rather than as none.
            Assert.Equal(new[] { " \t" }, ConsoleMonkey.CommandLineToArgs(" \t"));
        }
    }
}
