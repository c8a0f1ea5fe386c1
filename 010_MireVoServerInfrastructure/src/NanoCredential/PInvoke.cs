/*
 * Declares imports from the native NanoOtp.dll. Before the first call into the class, the static
 * constructor loads the copy of the DLL that matches the process bitness from an x64 or x86 folder
 * next to this assembly. Later DllImport lookups by bare name then resolve to that already loaded
 * module. Every import marshals text as ANSI and throws on characters with no ANSI mapping instead
 * of substituting look-alikes.
 */
using MireVo.Shared.Model;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace NanoCredential
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        
        static NativeMethods()
        {
            // CodeBase is a file URI, so its path is unescaped to turn sequences like %20 back
            // into characters before the directory is taken.
            string assemblyLocation = System.Uri.UnescapeDataString(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);
            string dllDirectory = System.IO.Path.GetDirectoryName(assemblyLocation);
            // The folder is chosen by the running process's bitness, because a 64-bit process
            // cannot load a 32-bit DLL and vice versa.
            string platform = (Environment.Is64BitProcess) ? "x64" : "x86";

            // If the folder is absent, nothing is preloaded and the imports fall back to the
            // normal DLL search order.
            if (System.IO.Directory.Exists(System.IO.Path.Combine(dllDirectory, platform)))
            {
                IntPtr ptrDll = LoadLibrary(System.IO.Path.Combine(dllDirectory, platform, "NanoOtp.dll"));
                if (ptrDll == IntPtr.Zero)
                {
                    // Thrown from a static constructor, this surfaces as
                    // TypeInitializationException, and every later use of NativeMethods in the
                    // process fails the same way.
                    throw new Exception(String.Format("Failed to load NanoOtp.dll from path: {0}", System.IO.Path.Combine(dllDirectory, platform, "NanoOtp.dll")));
                }
            }
        }

        /// <summary>
        /// Each bool result is marshalled as a 4-byte Win32 BOOL by default. StringBuilder
        /// arguments pass a writable ANSI buffer, whose capacity bounds what the native side can
        /// write.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool WriteCryptFile(
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder InputData,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Destination,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Password);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool ReadCryptFile(
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Source, 
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Password,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder OutputData, 
            UInt32 cbOutputData);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool AddWinCredential(
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder CredFileContents,
            UInt32 cbCredFileContents,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Role,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder User,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Password,
            bool isAutoLogin,
            bool noOtpPinRequired);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool UpdateWinCredential(
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder CredFileContents,
            UInt32 cbCredFileContents,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Role,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder User,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder Password,
            bool isAutoLogin,
            bool noOtpPinRequired);

        /// <summary>
        /// Unlike the other imports, the credentials go in as a read-only String, and the result is
        /// a UInt32 rather than a bool.
        /// </summary>
        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern UInt32 GenerateOTP(
            [MarshalAs(UnmanagedType.LPStr)]String pbCredentials,
            UInt32 cbCredentials,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder szOTP,
            UInt32 cchOTP,
            Int32 tsLen,
            Int32 tsCorrection);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool ListCredentials(
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder CredFileContents,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder OutBuffer,
            UInt32 cbBufferLen);

        [DllImport("NanoOtp.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool ListSettings(
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder EncryptionPassword,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder OutBuffer,
            UInt32 dwBufferLen);
    }
}
