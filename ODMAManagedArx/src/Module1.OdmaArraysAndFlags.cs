internal partial class Module1 {
    /// <summary>
    /// Test-and-clear: returns true only on the first call after euj is set, then resets it so
    /// later calls return false until it is set again.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TakePendingFlag() {
        if (euj) {
            euj = false;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Zeroes the first eight bytes of the handle, the stored array pointer, and returns the same
    /// handle for chaining.
    /// </summary>
    internal static unsafe pz* InitOdmaArray(pz* h) {
        *(long*)h = 0L;
        return h;
    }
    internal static unsafe void FreeOdmaArray(pz* h) {
        ulong p = *(ulong*)h;
        if (p != 0ul) {
            // Skipped when the slot is zero; clearing the slot afterwards makes a second call a
            // no-op.
            odmaClient_FreeArray(p);
        }
        *(long*)h = 0L;
    }
    /// <summary>
    /// Frees any held array before returning the slot's address, so a callee writing a new pointer
    /// there does not leak the old one.
    /// </summary>
    internal static unsafe char** GetOdmaArrayOutPointer(pz* h) {
        ulong p = *(ulong*)h;
        if (p != 0ul) {
            odmaClient_FreeArray(p);
        }
        *(long*)h = 0L;
        return (char**)h;
    }
    internal static unsafe char* GetOdmaArray(pz* h) {
        return *(char**)h;
    }
    internal static void AssemblyResolverInitialise() {
        AssemblyResolver.Initialise();
    }
    internal static void AssemblyResolverUninitialise() {
        AssemblyResolver.Uninitialise();
    }
    internal static void CloseAllSheetSetDatabases([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool closeDmsDocument) {
        // Databases are closed only when her() returns true.
        if (her()) {
            ODMAManagedArx.SheetSetMgr.Instance.CloseAllDatabases(closeDmsDocument);
        }
    }
    internal static void SetLocalDstOpening([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bLocalDSTOpening) {
        euz = bLocalDSTOpening;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsLocalDstOpening() {
        return euz;
    }
}
