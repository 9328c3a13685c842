// Stand-ins for the CAD host's ribbon and sheet-set manager, which cannot run here: the plug-in
// adds its tab to the ribbon, and the host opens sheet-set databases that the plug-in closes.
using System.Collections.Generic;

namespace Host
{
    public class RibbonTab
    {
        public string Title { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
    }

    public static class Ribbon
    {
        public static readonly List<RibbonTab> Tabs = new List<RibbonTab>();
    }

    public class SheetSetDatabase
    {
        public string FileName { get; set; }
    }

    public static class SheetSetManager
    {
        public static readonly List<SheetSetDatabase> Databases = new List<SheetSetDatabase>();

        public static SheetSetDatabase Open(string fileName)
        {
            SheetSetDatabase database = new SheetSetDatabase { FileName = fileName };
            Databases.Add(database);
            return database;
        }

        public static void Close(SheetSetDatabase database)
        {
            Databases.Remove(database);
        }
    }
}
