// Plays the CAD host, which cannot run here: loads the plug-in as the host's native side does,
// hands it the DMS stand-in as its connection, opens a data-shortcut working directory and
// prints its projects, then unloads the plug-in.
using System;
using CivilDataShortcut;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: mono Example.exe <working directory> <DMS stand-in folder>");
            return 2;
        }
        Module1.AssemblyResolverInitialise();
        Module1.InitializeRibbon();
        Module1.ShowRibbon();
        WDManager.Dms = new Stubs.FolderDms(args[1]);
        Module1.RaiseDmsUpdateEvent();
        foreach (Host.RibbonTab tab in Host.Ribbon.Tabs)
        {
            Console.WriteLine("Ribbon tab '" + tab.Title + "': " + (tab.IsVisible ? "visible" : "hidden") + ", " + (tab.IsEnabled ? "enabled" : "disabled"));
        }
        foreach (DataShortcutProject project in new WorkingDirectory(args[0]).Projects.Values)
        {
            Console.Write(project.ToStringExtended());
        }
        Module1.UninitializeRibbon();
        Module1.AssemblyResolverUninitialise();
        return 0;
    }
}
