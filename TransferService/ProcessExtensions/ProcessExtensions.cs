using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TransferService.ProcessExtensions
{
    /// <summary>
    /// Starts a program from the service in the session of the user at the console, so the user
    /// sees its window.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// Tells CreateProcessAsUser that the environment block holds UTF-16 strings, which is the
        /// form CreateEnvironmentBlock returns.
        /// </summary>
        private const uint CreateUnicodeEnvironment = 0x00000400;
        /// <summary>
        /// A console program gets its own console window instead of sharing one with the service.
        /// </summary>
        private const uint CreateNewConsole = 0x00000010;

        /// <summary>
        /// Field order and widths must match the Win32 STARTUPINFOW layout; the Unicode char set
        /// marshals the strings as wide strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static void StartProcessAsCurrentUser(string appPath)
        {
            // Fails when the console session has no logged-on user to take a token from.
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out var userToken))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "No user is logged on at the console.");
            }

            var environment = IntPtr.Zero;
            try
            {
                CreateEnvironmentBlock(out environment, userToken, false);
                // cb must hold the structure size; the desktop name places the window on the
                // interactive user's default desktop.
                var startupInfo = new StartupInfo { cb = Marshal.SizeOf<StartupInfo>(), lpDesktop = @"winsta0\default" };
                // No command line is passed, so the program starts with no arguments in its own
                // folder.
                if (!CreateProcessAsUser(userToken, appPath, null, IntPtr.Zero, IntPtr.Zero, false, CreateUnicodeEnvironment | CreateNewConsole,
                        environment, Path.GetDirectoryName(appPath), ref startupInfo, out var processInformation))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), $"Unable to start {appPath}.");
                }

                // Both handles are closed without waiting, so the started program runs on
                // untracked.
                CloseHandle(processInformation.hThread);
                CloseHandle(processInformation.hProcess);
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                // The token is closed on every path once it has been obtained.
                CloseHandle(userToken);
            }
        }
    }
}
