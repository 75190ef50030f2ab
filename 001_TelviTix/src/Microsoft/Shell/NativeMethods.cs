/*
 * Splits a Windows command-line string into an argument array. It calls the shell's
 * CommandLineToArgvW, copies each returned UTF-16 string into a managed array, and frees the
 * native block with LocalFree once the strings have been copied out. It also declares a delegate
 * type whose signature matches a window-message handler, with an out flag for whether the message
 * was handled.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.Shell
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "CommandLineToArgvW")]
        static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "LocalFree")]
        static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A zero pointer means the shell call failed, so no array is built and the error
                // is raised as a Win32Exception.
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                var result = new string[numArgs];
                for (int i = 0; i < numArgs; i++)
                {
                    // The native result is an array of pointers in which entry i sits at offset i
                    // times the pointer size; in a 64-bit process entry 2 is read at byte offset
                    // 16.
                    IntPtr currArg = Marshal.ReadIntPtr(
                        argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }
                return result;
            }
            finally
            {
                // This runs on success and on the throw path alike.
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(
            WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
