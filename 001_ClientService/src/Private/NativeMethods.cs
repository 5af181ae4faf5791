/*
 * Checks a file's Authenticode signature through WinVerifyTrust. IsAuthenticodeSignatureValid
 * wraps the path in a WintrustFileInfo and embeds it in a WintrustData, which copies it into
 * unmanaged memory. It then copies the action GUID and the WintrustData into separate HGlobal
 * blocks and passes their pointers, with no UI and no revocation check. Ownership is layered:
 * UnmanagedPointer frees the outer blocks, WintrustData frees the file-info block, and
 * WintrustFileInfo frees an optional subject GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace ClientService.Private;

public static class NativeMethods
{
    [DllImport("Wintrust.dll", SetLastError = false)]
    private static extern uint WinVerifyTrust(IntPtr nullPtr, IntPtr actionGuidPtr, IntPtr wintrustData);

    public static bool IsAuthenticodeSignatureValid(string filePath)
    {
        uint result = 0;
        Guid action = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
        var fileInfo = new WintrustFileInfo(filePath, Guid.Empty);

        try
        {
            using (var actionGuidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)))))
            using (var dataPointer = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WintrustData)))))
            {
                // Declared inside the pointer usings, so it is disposed first, while the outer
                // blocks still exist.
                using var wintrustData = new WintrustData(fileInfo);

                Marshal.StructureToPtr(action, actionGuidPtr, true);
                // StructureToPtr copies by value, so dataPointer holds the same pInfoStruct
                // address that wintrustData later frees.
                Marshal.StructureToPtr(wintrustData, dataPointer, true);

                // A zero window handle means no parent window, and dwUIChoice already requests no
                // UI.
                result = WinVerifyTrust(IntPtr.Zero, actionGuidPtr, dataPointer);
            }
        }
        finally
        {
            fileInfo.Dispose();
        }

        // Zero is the success code, and any nonzero status counts as invalid.
        return result == 0;
    }

    /// <summary>
    /// Fields are laid out sequentially in the order declared. Reordering or retyping any of them
    /// changes what the native call reads.
    /// </summary>
    private struct WintrustData : IDisposable
    {
        public uint cbStruct;

        public IntPtr pPolicyCallbackData;

        public IntPtr pSIPCallbackData;

        public UiChoice dwUIChoice;

        public RevocationCheckFlags fdwRevocationChecks;

        public UnionChoice dwUnionChoice;

        public IntPtr pInfoStruct;

        public StateAction dwStateAction;

        public IntPtr hWVTStateData;

        public TrustProviderFlags dwProvFlags;

        public UIContext dwUIContext;

        public IntPtr pwszURLReference;

        public WintrustData(WintrustFileInfo fileInfo)
        {
            this.cbStruct = (uint)Marshal.SizeOf(typeof(WintrustData));

            // The file info gets its own HGlobal block for pInfoStruct to point at. fDeleteOld is
            // false because the block is freshly allocated.
            this.pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WintrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, this.pInfoStruct, false);
            this.dwUnionChoice = UnionChoice.File;

            this.pPolicyCallbackData = IntPtr.Zero;
            this.pSIPCallbackData = IntPtr.Zero;
            this.dwUIChoice = UiChoice.NoUI;
            this.fdwRevocationChecks = RevocationCheckFlags.None;
            this.dwStateAction = StateAction.Ignore;
            this.hWVTStateData = IntPtr.Zero;
            this.pwszURLReference = IntPtr.Zero;
            this.dwProvFlags = TrustProviderFlags.Safer;
            this.dwUIContext = UIContext.Execute;
        }

        public void Dispose()
        {
            // Only the File choice owns a WintrustFileInfo block. DestroyStructure releases its
            // marshalled path string, and Dispose on the read-back copy frees a subject GUID if
            // one was set.
            if (this.dwUnionChoice == UnionChoice.File)
            {
                WintrustFileInfo info = Marshal.PtrToStructure<WintrustFileInfo>(this.pInfoStruct);
                info.Dispose();
                Marshal.DestroyStructure(this.pInfoStruct, typeof(WintrustFileInfo));
            }

            Marshal.FreeHGlobal(this.pInfoStruct);
        }
    }

    /// <summary>
    /// Bit flags; only Safer is used here.
    /// </summary>
    private enum TrustProviderFlags
    {
        UseIE4Trust = 1,

        NoIE4Chain = 2,

        NoPolicyUsage = 4,

        RevocationCheckNone = 16,

        RevocationCheckEndCert = 32,

        RevocationCheckChain = 64,

        RevocationCheckChainExcludeRoot = 128,

        Safer = 256,

        HashOnly = 512,

        UseDefaultOSVerCheck = 1024,

        LifetimeSigning = 2048
    }

    /// <summary>
    /// WholeChain takes the next value, 1.
    /// </summary>
    private enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    }

    /// <summary>
    /// All is 1, so NoUI is 2, NoBad is 3 and NoGood is 4.
    /// </summary>
    private enum UiChoice
    {
        All = 1,

        NoUI,

        NoBad,

        NoGood
    }

    private enum UnionChoice
    {
        File = 1,

        Catalog,

        Blob,

        Signer,

        Cert
    }

    private enum StateAction
    {
        Ignore = 0,

        Verify,

        Close,

        AutoCache,

        AutoCacheFlush
    }

    private enum UIContext
    {
        Execute = 0,

        Install = 1
    }
}

#pragma warning disable SA1401 // StyleCop fields should be marked as private.
/// <summary>
/// The path marshals as an LPTStr pointer, and DestroyStructure frees it.
/// </summary>
internal struct WintrustFileInfo : IDisposable
{
    public uint CbStruct;

    [MarshalAs(UnmanagedType.LPTStr)]
    public string PcwszFilePath;

    public IntPtr HFile;

    public IntPtr PgKnownSubject;

    public WintrustFileInfo(string filePath, Guid subject)
    {
        this.CbStruct = (uint)Marshal.SizeOf(typeof(WintrustFileInfo));
        this.PcwszFilePath = filePath;

        // An empty GUID leaves the pointer zero, so Dispose has nothing to free.
        if (subject != Guid.Empty)
        {
            this.PgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            Marshal.StructureToPtr(subject, this.PgKnownSubject, true);
        }
        else
        {
            this.PgKnownSubject = IntPtr.Zero;
        }

        this.HFile = IntPtr.Zero;
    }

    public void Dispose()
    {
        if (this.PgKnownSubject != IntPtr.Zero)
        {
            Marshal.DestroyStructure(this.PgKnownSubject, typeof(Guid));
            Marshal.FreeHGlobal(this.PgKnownSubject);
        }
    }
}
#pragma warning restore SA1401 // StyleCop fields should be marked as private.

/// <summary>
/// Owns one HGlobal block. Dispose frees it once and zeroes the field, and the finalizer frees it
/// if Dispose never ran.
/// </summary>
internal sealed class UnmanagedPointer : IDisposable
{
    private IntPtr ptr;

    internal UnmanagedPointer(IntPtr ptr)
    {
        this.ptr = ptr;
    }

    ~UnmanagedPointer()
    {
        this.Dispose();
    }

    /// <summary>
    /// Lets the wrapper be passed directly to StructureToPtr and WinVerifyTrust.
    /// </summary>
    public static implicit operator IntPtr(UnmanagedPointer ptr)
    {
        return ptr.ptr;
    }

    public void Dispose()
    {
        if (this.ptr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(this.ptr);
            this.ptr = IntPtr.Zero;
        }

        GC.SuppressFinalize(this);
    }
}
