using System.Runtime.InteropServices;

namespace sTorrent.Ui;

/// <summary>
/// Windows API calls for the native look of lists and trees. Under Mono on Linux the DLLs map to
/// the stand-in library (stubs/win32) through App.config, where every call does nothing.
/// </summary>
internal static class NativeMethods
{
    private const int LVM_GETHEADER = 0x101F, LVM_SETITEMSTATE = 0x102B, LVIS_SELECTED = 0x0002;
    private const int HDM_GETITEMW = 0x120B, HDM_SETITEMW = 0x120C, HDI_FORMAT = 0x0004;
    private const int HDF_SORTDOWN = 0x0200, HDF_SORTUP = 0x0400;
    private const int TVM_SETEXTENDEDSTYLE = 0x112C, TVS_EX_DOUBLEBUFFER = 0x0004;
    private const int EM_SETMARGINS = 0x00D3, EC_RIGHTMARGIN = 0x0002;

    [StructLayout(LayoutKind.Sequential)]
    private struct HDITEM
    {
        public int mask, cxy;
        public IntPtr pszText, hbm;
        public int cchTextMax, fmt;
        public IntPtr lParam;
        public int iImage, iOrder, type;
        public IntPtr pvFilter;
        public int state;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct LVITEM
    {
        public int mask, iItem, iSubItem, state, stateMask;
        public IntPtr pszText;
        public int cchTextMax, iImage;
        public IntPtr lParam;
        public int iIndent, iGroupId, cColumns;
        public IntPtr puColumns, piColFmt;
        public int iGroup;
    }

    [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
    private static extern int SetWindowTheme(IntPtr hwnd, string subAppName, string? subIdList);

    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref HDITEM lParam);

    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, ref LVITEM lParam);

    /// <summary>Explorer's look for lists and trees (hover, selection, tree arrows).</summary>
    public static void UseExplorerTheme(Control control) =>
        OnEveryHandle(control, () => SetWindowTheme(control.Handle, "Explorer", null));

    /// <summary>The tree's own double buffering, against flicker while it updates.</summary>
    public static void UseTreeViewDoubleBuffer(TreeView tree) =>
        OnEveryHandle(tree, () => SendMessage(tree.Handle, TVM_SETEXTENDEDSTYLE,
            (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER));

    /// <summary>Shows the sort arrow on one column header (-1: on none) and clears the others.</summary>
    public static void SetSortArrow(ListView list, int column, SortOrder order)
    {
        var header = SendMessage(list.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
        for (int i = 0; i < list.Columns.Count; i++)
        {
            var item = new HDITEM { mask = HDI_FORMAT };
            SendMessage(header, HDM_GETITEMW, (IntPtr)i, ref item);
            item.fmt &= ~(HDF_SORTUP | HDF_SORTDOWN);
            if (i == column && order != SortOrder.None)
                item.fmt |= order == SortOrder.Ascending ? HDF_SORTUP : HDF_SORTDOWN;
            SendMessage(header, HDM_SETITEMW, (IntPtr)i, ref item);
        }
    }

    /// <summary>Selects every row in one message (index -1), fast on long lists.</summary>
    public static void SelectAllRows(ListView list)
    {
        var item = new LVITEM { state = LVIS_SELECTED, stateMask = LVIS_SELECTED };
        SendMessage(list.Handle, LVM_SETITEMSTATE, (IntPtr)(-1), ref item);
    }

    /// <summary>Keeps text clear of a button placed over the right edge of the box.</summary>
    public static void SetRightMargin(TextBox box, int px) =>
        SendMessage(box.Handle, EM_SETMARGINS, (IntPtr)EC_RIGHTMARGIN, (IntPtr)(px << 16));

    /// <summary>Runs now if the handle exists, and again whenever it is (re)created.</summary>
    private static void OnEveryHandle(Control control, Action action)
    {
        control.HandleCreated += (_, _) => action();
        if (control.IsHandleCreated) action();
    }
}
