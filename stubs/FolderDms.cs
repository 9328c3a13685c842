// Stand-in for the document-management (DMS) server, which cannot be had here. It keeps its own
// copy of each document under <root>/store/<id> and copies documents out to its working folder,
// <root>/work/<location>/<name>, where a location is a folder path inside the DMS. Ids, references,
// satellites, project associations and unlocks live in memory for the life of the object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CivilDataShortcut;

namespace Stubs
{
    public class FolderDms : IDms
    {
        /// <summary>Where ImportDocument(file, keepLocked) puts a document; the real DMS asks the user.</summary>
        public const string DefaultLocation = "Documents";

        private readonly string root;
        /// <summary>Document id to its location and name, e.g. "Projects/site.dwg".</summary>
        public readonly Dictionary<string, string> Documents = new Dictionary<string, string>();
        public readonly Dictionary<string, IList<DataShortcutRefInfo>> References = new Dictionary<string, IList<DataShortcutRefInfo>>();
        /// <summary>Pairs of master and satellite ids.</summary>
        public readonly List<string[]> Satellites = new List<string[]>();
        /// <summary>Pairs of project and document ids.</summary>
        public readonly List<string[]> ProjectAssociations = new List<string[]>();
        public readonly List<string> Unlocked = new List<string>();

        public FolderDms(string root)
        {
            this.root = Path.GetFullPath(root);
            Directory.CreateDirectory(StorePath(""));
            Directory.CreateDirectory(WorkingFolder);
        }

        public string WorkingFolder
        {
            get { return Path.Combine(root, "work"); }
        }

        private string StorePath(string odmaid)
        {
            return Path.Combine(root, "store", odmaid);
        }

        public string ImportDocument(string fileName, bool keepLocked)
        {
            return ImportDocument(DefaultLocation, fileName, true, keepLocked, true);
        }

        /// <summary>
        /// This stub ignores silent, keepLocked and isReference; when the name is already used in
        /// the location it appends _1, _2 and so on before the extension, and the tests rely on
        /// this.
        /// </summary>
        public string ImportDocument(string location, string fileName, bool silent, bool keepLocked, bool isReference)
        {
            string name = Path.GetFileName(fileName);
            for (int i = 1; Documents.Values.Contains(Path.Combine(location, name), StringComparer.OrdinalIgnoreCase); i++)
            {
                name = Path.GetFileNameWithoutExtension(fileName) + "_" + i + Path.GetExtension(fileName);
            }
            string odmaid = Guid.NewGuid().ToString("N");
            File.Copy(fileName, StorePath(odmaid));
            Documents.Add(odmaid, Path.Combine(location, name));
            string workingCopy = GetFilePathByOdmaid(odmaid);
            if (Path.GetFullPath(fileName) != workingCopy)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(workingCopy));
                File.Copy(fileName, workingCopy, true);
            }
            return odmaid;
        }

        public string GetFilePathByOdmaid(string odmaid)
        {
            return odmaid != null && Documents.ContainsKey(odmaid) ? Path.Combine(WorkingFolder, Documents[odmaid]) : "";
        }

        /// <summary>A document whose stored copy is gone counts as deleted.</summary>
        private bool Exists(string odmaid)
        {
            return GetFilePathByOdmaid(odmaid) != "" && File.Exists(StorePath(odmaid));
        }

        public string CopyOutDocument(string odmaid)
        {
            if (!Exists(odmaid)) return "";
            string workingCopy = GetFilePathByOdmaid(odmaid);
            Directory.CreateDirectory(Path.GetDirectoryName(workingCopy));
            File.Copy(StorePath(odmaid), workingCopy, true);
            return workingCopy;
        }

        public bool CopyOutDocument(string odmaid, string targetPath)
        {
            if (!Exists(odmaid)) return false;
            File.Copy(StorePath(odmaid), targetPath, true);
            return true;
        }

        public string GetOdmaidByFilename(string fileName)
        {
            if (String.IsNullOrEmpty(fileName)) return "";
            string path = Path.GetFullPath(fileName);
            return Documents.Keys.FirstOrDefault(id => String.Equals(GetFilePathByOdmaid(id), path, StringComparison.OrdinalIgnoreCase)) ?? "";
        }

        public string GetOdmaidByReferenceId(string projectOdmaid, ulong modelId)
        {
            IList<DataShortcutRefInfo> references;
            if (projectOdmaid == null || !References.TryGetValue(projectOdmaid, out references)) return "";
            DataShortcutRefInfo found = references.FirstOrDefault(r => r.RefElmID == modelId);
            return found == null ? "" : found.ReferenceODMAID;
        }

        public string GetDmsLocationByFolderPath(string path, out string baseName)
        {
            string fullPath = Path.GetFullPath(path);
            bool isFolder = Directory.Exists(fullPath);
            baseName = isFolder ? "" : Path.GetFileNameWithoutExtension(fullPath);
            string folder = isFolder ? fullPath : Path.GetDirectoryName(fullPath);
            if (!(folder + "/").StartsWith(WorkingFolder + "/", StringComparison.OrdinalIgnoreCase)) return "";
            return folder.Substring(WorkingFolder.Length).TrimStart('/');
        }

        public void RegisterSatellite(string masterOdmaid, string satelliteOdmaid)
        {
            Satellites.Add(new[] { masterOdmaid, satelliteOdmaid });
        }

        public void RegisterReference(string projectOdmaid, IList<DataShortcutRefInfo> references)
        {
            References[projectOdmaid] = references;
        }

        public void RegisterProjectAssotiation(string projectOdmaid, string documentOdmaid)
        {
            ProjectAssociations.Add(new[] { projectOdmaid, documentOdmaid });
        }

        /// <summary>
        /// Only records the id for tests to read; no lock is released here.
        /// </summary>
        public void UnlockDocumentSilent(string odmaid)
        {
            Unlocked.Add(odmaid);
        }
    }
}
