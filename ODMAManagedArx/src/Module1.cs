internal partial class Module1 {
    /// <summary>
    /// Stores the flag in the shared static field euj, which other members of Module1 can read; the
    /// U1 marshalling means the native caller passes it as a single byte.
    /// </summary>
    internal static void SetDstReopening([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDSTReopening) {
        euj = bDSTReopening;
    }
    internal static unsafe int FindFile(char* pszName, a.od* buf) {
        // The caller's buffer is handed over as a char buffer with a fixed length of 260, so it
        // must hold at least 260 characters, and the return value of acedFindFile comes back
        // unchanged.
        return acedFindFile(pszName, (char*)buf, 260ul);
    }
    internal static unsafe HWND__* GetTreePanelItem(HWND__* hTree) {
        // Climbs two parent windows from the tree, then looks up child 30130 and, inside that,
        // child 30140; if any step finds no window, the null handle passes along the chain and the
        // method returns null.
        return GetDlgItem(GetDlgItem(GetParent(GetParent(hTree)), 30130), 30140);
    }
    internal static void SetNeedToOpenNewSheet([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bOpenRequired) {
        // If no SheetSetMgr instance exists yet, the request is silently dropped.
        if (ODMAManagedArx.SheetSetMgr.Instance != null) {
            ODMAManagedArx.SheetSetMgr.Instance.IsNeedToOpenNewSheet(bOpenRequired);
        }
    }
    internal static unsafe void AddFileNameToOdmaIdPair(char* documentPath, char* documentODMAID) {
        if (ODMAManagedArx.SheetSetMgr.Instance != null) {
            // Both native strings must be null-terminated; each is copied into a managed string
            // before it is forwarded.
            ODMAManagedArx.SheetSetMgr.Instance.AddFileNameToODMAidPair(new string(documentPath), new string(documentODMAID));
        }
    }
    internal static unsafe void CloseDeleteDatabase(char* tcDBName) {
        // Forwards only when her() returns true, in place of the null check the other sheet-set
        // forwarders use.
        if (her()) {
            ODMAManagedArx.SheetSetMgr.Instance.CloseDeleteDatabase(new string(tcDBName));
        }
    }
    internal static unsafe void HandleSheetSetDialogWindow(SheetSetManagerDialog* h, HWND__* hWnd) {
        // The dialog pointer h is ignored; only the window handle reaches hjf.
        hjf(hWnd);
    }
    internal static void RaiseDmsUpdateEvent() {
        DmsOnOffProvider.RaiseUpdateEvent();
    }
    internal static void InitializeRibbon() {
        PWRibbonControl.Initialize();
    }
    internal static void ShowRibbon() {
        PWRibbonControl.Show(true);
    }
    internal static void UninitializeRibbon() {
        PWRibbonControl.Uninitialise();
    }
    internal static void DisablePublishSaveConfirmation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDisable) {
        // UnderlayFormProcessor.Instance is used without a null check, so it must exist before
        // this method or the two below are called.
        ODMAManagedArx.UnderlayFormProcessor.Instance.DisablePublishSaveConfirmation(bDisable);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsUnderlayFormRecognized(HWND__* hwnd) {
        return ODMAManagedArx.UnderlayFormProcessor.Instance.IsFormRecognized(new System.IntPtr(hwnd));
    }
    internal static unsafe void ProcessUnderlayForm(HWND__* hwnd) {
        ODMAManagedArx.UnderlayFormProcessor.Instance.ProcessForm(new System.IntPtr(hwnd));
    }
}
