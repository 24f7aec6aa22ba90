/*
 * Win32 console helpers. ShowConsole makes console output visible by attaching to the parent's
 * console or creating a new one and showing its window. CommandLineToArgs splits a raw command
 * line using the shell's own splitting rules.
 */
namespace SimplDeploy.Runtime.InteropServices
{
    using System;
    using System.Runtime.InteropServices;

    public static class ConsoleMonkey
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int pid);
        /// <summary>
        /// Passed to AttachConsole, -1 selects the parent process's console.
        /// </summary>
        const int ATTACH_PARENT_PROCESS = -1;

        private const int SW_SHOW = 5;

        public static void ShowConsole()
        {
            // Attaching fails when the parent has no console or one is already attached, and then
            // a new console is allocated.
            if (!AttachConsole(ATTACH_PARENT_PROCESS))
            {
                AllocConsole();
            }
            ShowWindow(GetConsoleWindow(), SW_SHOW);
        }

        [DllImport("shell32.dll", SetLastError = true)]
        static extern IntPtr CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        public static string[] CommandLineToArgs(string commandLine)
        {
            // Null yields no arguments, and a blank string yields itself as the only argument
            // without calling the native splitter.
            if (commandLine == null)
            {
                return new string[0];
            }
            if (commandLine.Trim() == "")
            {
                return new string[] { commandLine };
            }
            int argc;
            var argv = CommandLineToArgvW(commandLine, out argc);
            if (argv == IntPtr.Zero)
            {
                // With SetLastError set, the parameterless Win32Exception carries the native error
                // code.
                throw new System.ComponentModel.Win32Exception();
            }
            try
            {
                var args = new string[argc];
                for (var i = 0; i < args.Length; i++)
                {
                    // argv is an array of pointers, so entry i sits at offset i*IntPtr.Size on
                    // both 32-bit and 64-bit processes.
                    var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }

                return args;
            }
            finally
            {
                // The native buffer is freed in finally, even if marshalling throws.
                Marshal.FreeHGlobal(argv);
            }
        }
    }
}
