/*
 * Checks that EscapeNameForFileSystem turns ':' and '/' into '!', and '*' and '?' into '@'.
 */
namespace SimplDeploy.Tests
{
    using Xunit;

    public class StringExtensionsTests
    {
        [Fact]
        public void EscapeNameForFileSystem_ReplacesSeparatorsAndWildcards()
        {
            Assert.Equal("https!!!example.org!a@b@c", "https://example.org/a*b?c".EscapeNameForFileSystem());
        }
    }
}
