using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>Set by SetDstReopening, taken once by TakePendingFlag.</summary>
    private static bool euj;
    private static bool euz;

    /// <summary>Whether the sheet-set manager is running.</summary>
    private static bool her() {
        return ODMAManagedArx.SheetSetMgr.Instance != null;
    }

    /// <summary>Starts the sheet-set manager, once, when the host shows its sheet-set dialog.</summary>
    private static unsafe void hjf(HWND__* hWnd) {
        if (!her()) {
            ODMAManagedArx.SheetSetMgr.Instance = new ODMAManagedArx.SheetSetMgr();
        }
    }

    /// <summary>The host's file search on its support path, writing the full path into result.</summary>
    [DllImport("hostcore")]
    private static extern unsafe int acedFindFile(char* name, char* result, ulong size);

    [DllImport("user32.dll")]
    private static extern unsafe HWND__* GetDlgItem(HWND__* hDlg, int nIDDlgItem);

    [DllImport("user32.dll")]
    private static extern unsafe HWND__* GetParent(HWND__* hWnd);

    /// <summary>Frees an array the DMS client allocated.</summary>
    [DllImport("odmaclient")]
    private static extern void odmaClient_FreeArray(ulong array);
}
