/*
 * Keeps a map from local sheet-set file names to the DMS ids they came from, filled by
 * AddFileNameToODMAidPair. CloseAllDatabases uses that map to close every open host sheet-set
 * database and, when asked, to unlock the DMS document behind each database it knows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CivilDataShortcut;

namespace ODMAManagedArx
{
    /// <summary>
    /// Follows the sheet-set databases the host opens from DMS documents, and closes them.
    /// </summary>
    internal class SheetSetMgr
    {
        internal static SheetSetMgr Instance { get; set; }

        /// <summary>Local sheet-set file to the DMS document it came from.</summary>
        private readonly Dictionary<string, string> odmaIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool needToOpenNewSheet;

        internal void AddFileNameToODMAidPair(string fileName, string odmaId)
        {
            odmaIds[fileName] = odmaId;
        }

        internal void IsNeedToOpenNewSheet(bool openRequired)
        {
            needToOpenNewSheet = openRequired;
        }

        internal void CloseDeleteDatabase(string fileName)
        {
            // ToList takes a copy first, so closing a database during the loop does not change the
            // sequence being enumerated.
            foreach (Host.SheetSetDatabase database in Host.SheetSetManager.Databases.Where(d => String.Equals(d.FileName, fileName, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Host.SheetSetManager.Close(database);
            }
            File.Delete(fileName);
        }

        internal void CloseAllDatabases(bool closeDmsDocument)
        {
            foreach (Host.SheetSetDatabase database in Host.SheetSetManager.Databases.ToList())
            {
                Host.SheetSetManager.Close(database);
                string odmaId;
                // File names match regardless of case, because of the dictionary's comparer; a
                // database with no recorded id is closed but nothing is unlocked.
                if (closeDmsDocument && odmaIds.TryGetValue(database.FileName, out odmaId))
                {
                    WDManager.Dms.UnlockDocumentSilent(odmaId);
                }
            }
            // The map is emptied whether or not anything was unlocked, so ids of closed databases
            // never carry over to later calls.
            odmaIds.Clear();
        }
    }
}
