/*
 * Wraps the shell32 routine that splits a command line into arguments and the kernel32 call that
 * frees its result. It also declares a delegate shape for window-message handlers.
 */
namespace xCapture.Wpf
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// Reads numArgs pointers from the returned array, each at i times the pointer size (8
        /// bytes in a 64-bit process, so the third is at offset 16), and copies each one as a
        /// UTF-16 string. A zero result becomes a Win32Exception, and the finally frees the array
        /// even then.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                string[] args = new string[numArgs];
                int pointerSize = Marshal.SizeOf(typeof(IntPtr));
                for (int i = 0; i < numArgs; i++)
                {
                    IntPtr argPointer = Marshal.ReadIntPtr(argv, i * pointerSize);
                    args[i] = Marshal.PtrToStringUni(argPointer);
                }
                return args;
            }
            finally
            {
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
