/*
 * P/Invoke binding to NanoSubAuth.dll that checks a login made of user name, password and one-time
 * code.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Gen3Gui
{
    public static class NativeMethods
    {
        /// <summary>
        /// The three strings are marshalled as ANSI. Characters with no ANSI mapping throw instead
        /// of being replaced.
        /// </summary>
        [DllImport("NanoSubAuth.dll", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern bool ValidateOtpLogin(
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder UserName,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Password,
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder Otp);
    }
}
