using System.Runtime.InteropServices;

/// <summary>What a window handle points at; only ever used by pointer.</summary>
internal struct HWND__ { }

/// <summary>The host's sheet-set manager dialog object; only ever passed by pointer.</summary>
internal struct SheetSetManagerDialog { }

/// <summary>An 8-byte slot holding a pointer to an array the DMS client allocated.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct pz { }

namespace a
{
    /// <summary>A path buffer of 260 characters.</summary>
    internal unsafe struct od
    {
        public fixed char path[260];
    }
}
