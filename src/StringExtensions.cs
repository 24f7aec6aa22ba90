/*
 * String helpers for URL and path handling: escaping URIs, mapping URLs to file-name-safe text,
 * trimming characters from either end and ensuring a trailing separator.
 */
namespace SimplDeploy
{
    using System;

    public static class StringExtensions
    {
        public static bool HasValue(this string s)
        {
            return !string.IsNullOrWhiteSpace(s);
        }

        public static string EscapeUri(this string uri)
        {
            // Any '%' counts as already escaped, so "a b%20" is returned unchanged.
            if (IsUriEscaped(uri))
            {
                return uri;
            }
            return Uri.EscapeUriString(uri);
        }

        private static bool IsUriEscaped(this string uri)
        {
            return uri.Contains("%");
        }

        public static string EscapeNameForFileSystem(this string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                return Uri.UnescapeDataString(name).Replace('/', '!').Replace(':', '!').Replace('\\', '!').Replace('?', '@').Replace('*', '@').Replace('"', '@').Replace('<', '@').Replace('>', '@').Replace('|', '@');
            }
            return name;
        }

        public static string RemoveLeft(this string str, int numberOfCharacters)
        {
            // A count equal to the length yields "". A longer count throws.
            if (str.Length < numberOfCharacters)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfCharacters), "string is shorter than characters required");
            }
            return str.Substring(numberOfCharacters, str.Length - numberOfCharacters);
        }

        public static string RemoveRight(this string str, int numberOfCharacters)
        {
            if (str.Length < numberOfCharacters)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfCharacters), "string is shorter than characters required");
            }
            // Example: RemoveRight("setup.exe", 4) gives "setup".
            return str.Substring(0, str.Length - numberOfCharacters);
        }

        public static string AppendSlashIfNotExists(this string str)
        {
            return AppendIfNotExists(str, "/");
        }

        public static string AppendBackSlashIfNotExists(this string str)
        {
            return AppendIfNotExists(str, @"\");
        }

        public static string AppendIfNotExists(this string str, string append)
        {
            // Uses a culture-sensitive EndsWith. "a/" stays "a/" and "a" becomes "a/".
            if (!(str.EndsWith(append)))
            {
                str += append;
            }
            return str;
        }
    }
}
