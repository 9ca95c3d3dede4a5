/*
 * Picks a launch path by whether the process is interactive. In the interactive case the shell
 * starts the program and the returned object is disposed at once, without waiting for the program.
 * Otherwise it takes the console user's token, builds a quoted command line and calls
 * CreateProcessAsUser on the interactive window station's default desktop. It then releases both
 * returned handles and the token.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace RNCService;

/// <summary>
/// Starts a program for the user. An interactive process starts it through the shell. A Windows
/// service runs in session 0, where nothing is visible, so there the program is started on the
/// desktop of the user logged on at the console. Failures throw.
/// </summary>
public static class InteractiveProcessLauncher
{
    public static void Start(string fileName, string arguments)
    {
        if (Environment.UserInteractive)
        {
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
            return;
        }

        uint sessionId = WTSGetActiveConsoleSessionId();
        // 0xFFFFFFFF is the value WTSGetActiveConsoleSessionId returns when no session is attached
        // to the console.
        if (sessionId == 0xFFFFFFFF) throw new InvalidOperationException("No user is logged on at the console");
        if (!WTSQueryUserToken(sessionId, out IntPtr userToken)) throw new Win32Exception(Marshal.GetLastWin32Error());

        try
        {
            // cb must hold the struct size. lpDesktop puts the window on the user's visible
            // desktop.
            var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf<STARTUPINFO>(), lpDesktop = @"winsta0\default" };
            // The file name is quoted so that a path with spaces stays one token, and the
            // arguments are appended as given. A StringBuilder is passed because
            // CreateProcessAsUser may modify the command-line buffer.
            var commandLine = new StringBuilder($"\"{fileName}\" {arguments}");
            // A null environment block means the child gets the calling service's environment
            // rather than the user's.
            if (!CreateProcessAsUser(userToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null,
                                     ref startupInfo, out PROCESS_INFORMATION processInfo))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // Both handles are closed at once. The new process keeps running, and nothing waits
            // for it.
            CloseHandle(processInfo.hThread);
            CloseHandle(processInfo.hProcess);
        }
        finally
        {
            // Runs whether or not the launch throws, so the token is never left open.
            CloseHandle(userToken);
        }
    }

    /// <summary>
    /// CharSet.Unicode makes the string fields marshal as UTF-16, which matches the Unicode
    /// CreateProcessAsUser import.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct STARTUPINFO
    {
        public int cb;
        public string? lpReserved;
        public string? lpDesktop;
        public string? lpTitle;
        public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
        public short wShowWindow, cbReserved2;
        public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_INFORMATION
    {
        public IntPtr hProcess, hThread;
        public int dwProcessId, dwThreadId;
    }

    [DllImport("kernel32.dll")]
    private static extern uint WTSGetActiveConsoleSessionId();

    [DllImport("wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateProcessAsUser(IntPtr hToken, string? lpApplicationName, StringBuilder lpCommandLine,
        IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
        IntPtr lpEnvironment, string? lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);
}
