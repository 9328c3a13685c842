/*
 * Adds one ribbon tab and keeps its enabled state in step with WDManager.Dms by listening to
 * DmsOnOffProvider.Update. Uninitialise removes both the handler and the tab.
 */
using System;
using CivilDataShortcut;

/// <summary>
/// The plug-in's tab on the host ribbon, enabled only while a DMS connection exists.
/// </summary>
internal static class PWRibbonControl
{
    private static Host.RibbonTab tab;

    internal static void Initialize()
    {
        // A second call does nothing, so the tab and the handler are added only once.
        if (tab != null) return;
        tab = new Host.RibbonTab { Title = "Document management" };
        Host.Ribbon.Tabs.Add(tab);
        DmsOnOffProvider.Update += OnDmsUpdate;
        // Sets the state at once, so a connection made before Initialize shows without waiting for
        // the next RaiseUpdateEvent.
        OnDmsUpdate(null, EventArgs.Empty);
    }

    internal static void Show(bool show)
    {
        if (tab != null) tab.IsVisible = show;
    }

    internal static void Uninitialise()
    {
        if (tab == null) return;
        DmsOnOffProvider.Update -= OnDmsUpdate;
        Host.Ribbon.Tabs.Remove(tab);
        tab = null;
    }

    private static void OnDmsUpdate(object sender, EventArgs e)
    {
        tab.IsEnabled = WDManager.Dms != null;
    }
}
