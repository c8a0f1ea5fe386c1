/*
 * Declares P/Invoke bindings for a native OTP and credential-file library, and preloads the copy
 * of that DLL that matches the process bitness. Because the class has an explicit static
 * constructor, that constructor runs before the first call to any binding. It finds the assembly's
 * folder and, if an x64 or x86 subfolder exists, loads NanoOtp.dll from there. Later DllImport
 * lookups by name then reuse the module already loaded instead of searching the default paths.
 * Without that subfolder, the normal DLL search applies.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace NanoCredential
{
    static class NativeMethods
    {
        /// <summary>
        /// Returns the module handle, or IntPtr.Zero when the DLL could not be loaded.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Every NanoOtp binding marshals strings as ANSI and throws on characters the code page
        /// cannot map, rather than substituting best-fit ones; bool results are read as 4-byte
        /// Win32 BOOL values.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WriteCryptFile([MarshalAs(UnmanagedType.LPStr)]  StringBuilder InputData, [MarshalAs(UnmanagedType.LPStr)]  StringBuilder Destination, [MarshalAs(UnmanagedType.LPStr)]  StringBuilder Password);

        /// <summary>
        /// OutputData is written by the native side, so its StringBuilder capacity must cover
        /// cbOutputData.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ReadCryptFile([MarshalAs(UnmanagedType.LPStr)]  StringBuilder Source, [MarshalAs(UnmanagedType.LPStr)]  StringBuilder Password, [MarshalAs(UnmanagedType.LPStr)]  StringBuilder OutputData, UInt32 cbOutputData);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool AddWinCredential([MarshalAs(UnmanagedType.LPStr)] StringBuilder CredFileContents, UInt32 cbCredFileContents, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Role,
                                                    [MarshalAs(UnmanagedType.LPStr)] StringBuilder User, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Password, Boolean isAutoLogin, Boolean noOtpPinRequired);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UpdateWinCredential([MarshalAs(UnmanagedType.LPStr)] StringBuilder CredFileContents, UInt32 cbCredFileContents, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Role,
                                                        [MarshalAs(UnmanagedType.LPStr)] StringBuilder User, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Password, Boolean isAutoLogin, Boolean noOtpPinRequired);

        /// <summary>
        /// Returns a numeric status instead of a BOOL; the credentials go in as a read-only string,
        /// and szOTP receives the output within cchOTP characters.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        internal static extern UInt32 GenerateOTP([MarshalAs(UnmanagedType.LPStr)] string pbCredentials, UInt32 cbCredentials, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szOTP,
                                                  UInt32 cchOTP, Int32 tsLen, Int32 tsCorrection);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern Boolean ListCredentials([MarshalAs(UnmanagedType.LPStr)] StringBuilder CredFileContents, [MarshalAs(UnmanagedType.LPStr)] StringBuilder OutBuffer,
                                                       UInt32 cbBufferLen);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ListSettings([MarshalAs(UnmanagedType.LPStr)] StringBuilder EncryptionPassword, [MarshalAs(UnmanagedType.LPStr)] StringBuilder OutBuffer, UInt32 dwBufferLen);

        /// <summary>
        /// A load failure throws here, which surfaces as TypeInitializationException and leaves
        /// every binding in this class unusable for the rest of the AppDomain.
        /// </summary>
        static NativeMethods()
        {
            // Get local NanoOtp.dll free thread dll
            var codeBasePath = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);
            // CodeBase is a file URI, so it was unescaped to turn %20 and similar escapes back
            // into path characters; its directory is the assembly folder.
            var locationPath = Path.GetDirectoryName(codeBasePath);
            // A 32-bit process cannot load a 64-bit DLL, or the reverse, so process bitness picks
            // the subfolder.
            string targetArch = Environment.Is64BitProcess ? "x64" : "x86";

            if (Directory.Exists(Path.Combine(locationPath, targetArch)))
            {
                var dllptr = LoadLibrary(Path.Combine(locationPath, targetArch, "NanoOtp.dll"));
                if (dllptr == IntPtr.Zero)
                {
                    throw new Exception(string.Format("Failed to load NanoOtp.dll from path: {0}", Path.Combine(locationPath, targetArch, "NanoOtp.dll")));
                }
            }
        }
    }
}
