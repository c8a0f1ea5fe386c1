/*
 * Interop declarations for calling WinVerifyTrust in Wintrust.dll, with enums whose numeric values
 * mirror the native WINTRUST_DATA constants.
 */
using System;
using System.Runtime.InteropServices;

namespace TalviTo.Updater.Core.WinTrust
{
    internal enum UIContext
    {
        Execute = 0,
        Install = 1
    }

    internal enum UiChoice
    {
        /// <summary>
        /// Starts at 1, so NoUI, NoBad and NoGood take 2, 3 and 4 to match the native values.
        /// </summary>
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }

    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    }

    internal enum StateAction
    {
        Ignore = 0,
        /// <summary>
        /// Verify keeps native state open until a later Close call releases it.
        /// </summary>
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }

    internal enum TrustProviderFlags
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Returns zero when the signature verifies; any other value is an error code.
        /// </summary>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        internal static extern uint WinVerifyTrust(
            [In]    IntPtr hWnd,
            [In]    IntPtr pgActionID,
            [In]    IntPtr pWinTrustData);
    }

    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }
}
