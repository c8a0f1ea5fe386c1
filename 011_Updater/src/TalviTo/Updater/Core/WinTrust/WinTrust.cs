using System;
using System.Runtime.InteropServices;

namespace TalviTo.Updater.Core.WinTrust
{
    /// <summary>
    /// Checks the Authenticode signature of a file with WinVerifyTrust.
    /// </summary>
    internal static class WinTrust
    {
        /// <summary>
        /// Policy GUID for WinVerifyTrust. It is copied into unmanaged memory at pAction because
        /// the API takes a pointer to the GUID, not the value.
        /// </summary>
        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Unicode with LPWStr marshals the path as UTF-16, which the wide-character WinVerifyTrust
        /// expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public UiChoice dwUIChoice;
            public RevocationCheckFlags fdwRevocationChecks;
            public UnionChoice dwUnionChoice;
            public IntPtr pFile;
            public StateAction dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public TrustProviderFlags dwProvFlags;
            public UIContext dwUIContext;
        }

        /// <summary>
        /// True when the file carries a valid, trusted signature.
        /// </summary>
        internal static bool WinVerifyTrust(string fileName)
        {
            // The API reads cbStruct to know how large the structure is, so it must hold the
            // marshalled size, not a guess.
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = fileName };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            IntPtr pData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustData)));
            IntPtr pAction = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            try
            {
                // fDeleteOld is false because the fresh HGlobal block holds nothing to free yet.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = UiChoice.NoUI,
                    fdwRevocationChecks = RevocationCheckFlags.None,
                    dwUnionChoice = UnionChoice.File,
                    pFile = pFile,
                    dwStateAction = StateAction.Ignore,
                    dwProvFlags = TrustProviderFlags.RevocationCheckNone,
                    dwUIContext = UIContext.Execute
                };
                Marshal.StructureToPtr(data, pData, false);
                Marshal.StructureToPtr(WintrustActionGenericVerifyV2, pAction, false);
                // A window handle of -1 means no parent window. Only a zero result counts as
                // trusted; an unsigned file, a bad signature or an untrusted chain all give a
                // nonzero result and so false.
                return NativeMethods.WinVerifyTrust(new IntPtr(-1), pAction, pData) == 0;
            }
            finally
            {
                // StructureToPtr allocated a native copy of the path string inside pFile.
                // DestroyStructure frees that copy and must run before the block itself is freed.
                // WinTrustData holds only pointers and enums, so pData needs no such call.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(pData);
                Marshal.FreeHGlobal(pAction);
            }
        }
    }
}
