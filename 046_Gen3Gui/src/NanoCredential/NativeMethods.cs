/*
 * P/Invoke declarations for NanoOtp.dll, which reads and writes encrypted files, adds and updates
 * Windows credentials, generates OTP values, and lists credentials and settings. A static
 * constructor runs before the first call to any of these methods. It loads the DLL from an
 * architecture-specific subfolder beside this assembly, so the later name-based DllImport lookups
 * resolve to that already-loaded module.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using System.IO;

namespace NanoCredential
{
    static class NativeMethods
    {
        /// <summary>
        /// Used only by the static constructor to preload the native DLL by full path.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Every string parameter in these imports is marshalled as ANSI. Best-fit mapping is off,
        /// and unmappable characters throw rather than being silently altered.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool WriteCryptFile(
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder InputData,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Destination,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Password);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool ReadCryptFile(
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Source,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Password,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder OutputData,
            uint cbOutputData);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool AddWinCredential(
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder CredFileContents,
            uint cbCredFileContents,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Role,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder User,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Password,
            bool isAutoLogin,
            bool noOtpPinRequired);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool UpdateWinCredential(
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder CredFileContents,
            uint cbCredFileContents,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Role,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder User,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Password,
            bool isAutoLogin,
            bool noOtpPinRequired);

        /// <summary>
        /// Unlike the other imports, this one returns a uint instead of a bool and takes its
        /// credentials as a plain string.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern uint GenerateOTP(
            [MarshalAs(UnmanagedType.LPStr)]
            string pbCredentials,
            uint cbCredentials,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder szOTP,
            uint cchOTP,
            int tsLen,
            int tsCorrection);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool ListCredentials(
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder CredFileContents,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder OutBuffer,
            uint cbBufferLen);

        [DllImport("NanoOtp.dll", CharSet=CharSet.Ansi, BestFitMapping=false, ThrowOnUnmappableChar=true)]
        internal static extern bool ListSettings(
            [MarshalAs(UnmanagedType.LPStr)] 
            StringBuilder EncryptionPassword, 
            [MarshalAs(UnmanagedType.LPStr)] 
            StringBuilder OutBuffer, 
            uint dwBufferLen);

        static NativeMethods()
        {
            // CodeBase is a file URI. Converting it to a Uri and unescaping the path turns, for
            // example, "%20" back into a space so Path methods receive a real directory.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            Uri uri = new Uri(codeBase);
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            var directory = Path.GetDirectoryName(path);

            // A 64-bit process installed in C:\App would look for C:\App\x64\NanoOtp.dll. A 32-bit
            // process would look in C:\App\x86.
            string architecture = Environment.Is64BitProcess ? "x64" : "x86";

            // If the subfolder is absent nothing is preloaded, and the normal DLL search order
            // applies when an import is first called.
            if (Directory.Exists(Path.Combine(directory, architecture)))
            {
                var ptr = LoadLibrary(Path.Combine(directory, architecture, "NanoOtp.dll"));

                // LoadLibrary returns a null handle on failure. The exception thrown from this
                // static constructor surfaces as a TypeInitializationException, and the class
                // stays unusable for the rest of the process.
                if (ptr == IntPtr.Zero)
                {
                    throw new Exception(string.Format("Failed to load NanoOtp.dll from path: {0}", Path.Combine(directory, architecture, "NanoOtp.dll")));
                }
            }
        }
    }
}
