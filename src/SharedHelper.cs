/*
 * Reads and writes name=value lines in INI-style files, including alternate data streams such as
 * the root URL stream and Zone.Identifier. Reads use a raw CreateFile handle opened with read
 * sharing. Writes rebuild the whole content, replacing the first matching line or appending one,
 * then truncate and rewrite. Matching ignores spaces and case, so "RootUrl = x" matches rootUrl.
 */
namespace SimplDeploy
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    public static class SharedHelper
    {
        public static bool TryReadParameterFromIni(string fileName, string parameterName, out string value)
        {
            value = null;
            // An unopenable file or stream returns false with value null.
            if (!NativeMethods.TryGetFileContent(fileName, out string[] lines))
            {
                return false;
            }
            // Throws InvalidOperationException if more than one line matches.
            var line = lines.SingleOrDefault(l => LineContainsParameter(l, parameterName));
            if (line == null)
            {
                return false;
            }
            value = line.Split('=')[1].Trim();
            // A blank value returns false, even though value is then "".
            return !string.IsNullOrWhiteSpace(value);
        }

        private static bool LineContainsParameter(string line, string parameterName)
        {
            // Spaces are removed anywhere in the line before the case-insensitive "name=" prefix
            // test, so "rootUrlX=" does not match "rootUrl".
            return line.Replace(" ", "").StartsWith(parameterName + "=", StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsWellFormedUri(string uri, bool escapeFirst = false)
        {
            if (!string.IsNullOrWhiteSpace(uri))
            {
                // Escaping applies only to the well-formedness check. The scheme test below uses
                // the raw string and is case-sensitive.
                if (Uri.IsWellFormedUriString(escapeFirst ? uri.EscapeUri() : uri, UriKind.Absolute))
                {
                    return Constants.SupportedRootUrl.All.Any(p => uri.StartsWith(p));
                }
            }
            return false;
        }

        public static void SetParameterForIni(string fileName, string parameterName, string value)
        {
            var line = $"{parameterName}={value}";
            // The existing content is read with File.ReadAllLines. A missing file starts with no
            // lines.
            var lines = (File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0]).ToList();

            bool found = false;
            for (int i = 0; i < lines.Count; i++)
            {
                found = LineContainsParameter(lines[i], parameterName);
                if (found)
                {
                    // Only the first matching line is replaced, and later duplicates stay.
                    lines[i] = line;
                    break;
                }
            }

            if (!found)
            {
                lines.Add(line);
            }

            // Opened with read sharing and created if missing. It is truncated so a shorter new
            // content leaves no tail of old text.
            var stream = NativeMethods.CreateFileStream(fileName, FileAccess.ReadWrite, FileMode.OpenOrCreate, FileShare.Read);
            stream.SetLength(0);
            using (var streamWriter = new StreamWriter(stream))
            {
                // Lines are joined with no trailing newline.
                streamWriter.Write(string.Join(Environment.NewLine, lines));
                streamWriter.Flush();
                streamWriter.Close();
            }
        }

        // see: http://stackoverflow.com/questions/1601626/c-sharp-read-file-ignoring-other-processes
        private class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern SafeFileHandle CreateFile(
                                        string lpFileName,
                                        FileAccess dwDesiredAccess,
                                        FileShare dwShareMode,
                                        IntPtr lpSecurityAttributes,
                                        FileMode dwCreationDisposition,
                                        int dwFlagsAndAttributes,
                                        IntPtr hTemplateFile);

            public static bool TryGetFileContent(string path, out string[] lines)
            {
                var fileHandle = GetFileHandle(path, FileAccess.Read, FileMode.Open, FileShare.Read);

                lines = new string[0];
                // A missing file or stream gives an invalid handle. The method then returns false
                // with an empty array.
                if (fileHandle.IsInvalid)
                {
                    return false;
                }
                using (var fileStream = new FileStream(fileHandle, FileAccess.Read))
                using (var reader = new StreamReader(fileStream))
                {
                    var result = new List<string>();
                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        result.Add(line);
                    }
                    lines = result.ToArray();
                    return true;
                }
            }

            public static FileStream CreateFileStream(string path, FileAccess access, FileMode mode, FileShare share)
            {
                var fileHandle = GetFileHandle(path, access, mode, share);
                if (fileHandle.IsInvalid)
                {
                    // The parameterless Win32Exception picks up the last native error from
                    // CreateFile.
                    throw new IOException("Could not open file stream.", new System.ComponentModel.Win32Exception());
                }
                return new FileStream(fileHandle, access);
            }

            private static SafeFileHandle GetFileHandle(string path, FileAccess access, FileMode mode, FileShare share)
            {
                // FileMode values 1 to 5 match Win32 creation dispositions, but Append has no
                // counterpart. It is mapped to open-or-create without seeking to the end.
                if (mode == FileMode.Append)
                {
                    mode = FileMode.OpenOrCreate;
                }

                // The access, share and mode enums go straight to CreateFile, with no security
                // attributes, flags or template.
                return CreateFile(path, access, share, IntPtr.Zero, mode, 0, IntPtr.Zero);
            }
        }
    }
}
