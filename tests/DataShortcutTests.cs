/*
 * Exercises DataShortcutProject and WorkingDirectory against the folder-based DMS that Support
 * exposes as Dms. The tests cover loading local folders and DMS packages, opening and updating
 * packages, and importing a project with its drawings and satellite files. They also cover
 * exporting, marking drawings deleted in the DMS, lookups by each key, reference registration,
 * copying a related document out, and finding moved drawings. Answers to prompts are given with
 * Answer before the call that asks. Expected names depend on FolderDms's rules, such as appending
 * _1 to a name already used in a location.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CivilDataShortcut;
using Xunit;

namespace Tests
{
    public class DataShortcutTests : Support
    {
        /// <summary>
        /// Writes the site project into a fresh DMS working directory; loading that folder gives
        /// the package path of project Site-1.
        /// </summary>
        private string DmsPackage()
        {
            WorkingDirectory wd = DmsWorkingDirectory();
            WriteSiteProject(wd.Folder);
            return wd.Projects["Site-1"].PackageFileName;
        }

        [Fact]
        public void OpenWorkingDirectory_LoadsLocalFoldersDmsPackagesAndPacksUnpackedDmsFolders()
        {
            DataShortcutProject local = LocalProject();
            Assert.True(local.IsLocal);
            Assert.Equal(3, local.DSCount);

            WorkingDirectory wd = DmsWorkingDirectory();
            WriteSiteProject(wd.Folder);
            DataShortcutProject packed = wd.Projects["Site-1"];
            Assert.False(packed.IsLocal);
            // The package is named after the folder, Site, not after the project ID, Site-1.
            Assert.Equal(Path.Combine(wd.Folder, "Site.CivilDSProj"), packed.PackageFileName);
            Assert.True(File.Exists(packed.PackageFileName));
            // The package was imported into the DMS, so its working-copy path maps back to the
            // project's id.
            Assert.Equal(Dms.GetOdmaidByFilename(packed.PackageFileName), packed.ODMAID);
            Assert.NotEmpty(packed.ODMAID);

            // With the unpacked folder gone, only the package is left, so the new WorkingDirectory
            // must load the project from the package file rather than from a folder.
            Directory.Delete(packed.Folder, true);
            DataShortcutProject opened = new WorkingDirectory(wd.Folder).Projects["Site-1"];
            Assert.False(opened.IsLocal);
            Assert.Equal(3, opened.DSCount);
        }

        [Fact]
        public void OpenByDMSPRJ_UnpacksLoadsShortcutsAndFindsTheProjectId()
        {
            string package = DmsPackage();
            DataShortcutProject project = DataShortcutProject.OpenByDMSPRJ(package);
            DataShortcut eg = project.GetDataShortcutByName("EG");
            Assert.Equal(DataShortcutType.Surfaces, eg.Type);
            // The drawing path is read back as the shortcut file holds it, outside the DMS working
            // folder.
            Assert.Equal(Path.Combine(Temp, "drawings", "site.dwg"), eg.Filename);
            Assert.Equal(3, eg.ModelId);
            Assert.Equal(6, project.GetDataShortcutByName("Road1").ModelId);
            Assert.Equal(Dms.GetOdmaidByFilename(package), project.ODMAID);

            // An older, longer shortcut file left in a project folder that cannot be moved away
            File.AppendAllText(eg.XmlFilename, new string(' ', 100) + "<Stale/>");
            // Even with the longer leftover shortcut file and this marker file, the reopened EG
            // must still give the original drawing path.
            File.WriteAllText(Path.ChangeExtension(package, null) + DataShortcutProject.DirectoryRemaned_Prefix, "");
            Assert.Equal(eg.Filename, DataShortcutProject.OpenByDMSPRJ(package).GetDataShortcutByName("EG").Filename);
        }

        [Fact]
        public void UpdatePackage_SavesAChangedShortcutIntoItsFileAndThePackage()
        {
            string package = DmsPackage();
            DataShortcutProject project = DataShortcutProject.OpenByDMSPRJ(package);
            DataShortcut eg = project.GetDataShortcutByName("EG");
            // The new path appears nowhere else, so finding it proves that UpdatePackage wrote it.
            eg.Filename = "/elsewhere/site2.dwg";
            project.UpdatePackage();
            Assert.Contains("/elsewhere/site2.dwg", File.ReadAllText(eg.XmlFilename));
            // Reopening from the package checks that the package, and not only the shortcut file
            // on disk, holds the new path.
            Assert.Equal("/elsewhere/site2.dwg", DataShortcutProject.OpenByDMSPRJ(package).GetDataShortcutByName("EG").Filename);
        }

        [Fact]
        public void ImportProject_ImportsEachDrawingOnceWithSatellitesAndRegistersTheProject()
        {
            DataShortcutProject project = ImportedProject();
            Assert.Equal(1, Answered);
            string site = Dms.GetOdmaidByFilename(Path.Combine(Dms.WorkingFolder, "Documents", "site.dwg"));
            string road = Dms.GetOdmaidByFilename(Path.Combine(Dms.WorkingFolder, "Documents", "road.dwg"));
            // The drawings and satellites land in the default Documents location and the package
            // in Projects; road.dwg appears once, although Road1 and Road1P both use it.
            Assert.Equal(new[] { "Documents/road.dwg", "Documents/site.dwg", "Documents/site_1.grs", "Documents/site_a.mms", "Projects/Site.CivilDSProj" },
                Dms.Documents.Values.OrderBy(v => v));
            // The two satellite files, the .grs and the .mms, are registered under the site
            // drawing.
            Assert.Equal(2, Dms.Satellites.Count(s => s[0] == site));

            DataShortcut eg = project.GetDataShortcutByName("EG");
            Assert.Equal(Dms.GetFilePathByOdmaid(site), eg.Filename);
            // The relative path leads from the Projects folder that holds the package to
            // Documents.
            Assert.Equal("../Documents/site.dwg", eg.DWGRelPath);
            Assert.Equal(road, project.GetDataShortcutByName("Road1P").ReferenceODMAID);

            Assert.Equal(Dms.GetOdmaidByFilename(project.PackageFileName), project.ODMAID);
            // EG's model id 3 resolves to the site drawing through the registered references.
            Assert.Equal(site, Dms.GetOdmaidByReferenceId(project.ODMAID, 3));
            IEnumerable<string> drawings = new[] { road, site }.OrderBy(i => i);
            Assert.Equal(drawings, Dms.ProjectAssociations.Where(a => a[0] == project.ODMAID).Select(a => a[1]).OrderBy(i => i));
            // Only the two drawings are unlocked, not the satellites or the package.
            Assert.Equal(drawings, Dms.Unlocked.OrderBy(i => i));
        }

        [Fact]
        public void ImportProject_RenamesSatellitesWithADrawingTheDmsRenamed()
        {
            // Putting site.dwg into Documents first makes the project's copy site_1.dwg, and its
            // satellite must follow as site_1_a.mms.
            Dms.ImportDocument(Drawing("site.dwg"), false);
            DataShortcutProject project = ImportedProject();
            Assert.EndsWith("/Documents/site_1.dwg", project.GetDataShortcutByName("EG").Filename);
            Assert.Contains("Documents/site_1_a.mms", Dms.Documents.Values);

            // Again from a folder whose name holds the drawing's base name
            string folder = Folder("site"), site = Path.Combine(folder, "site.dwg");
            File.Copy(Drawing("site.dwg"), site);
            File.Copy(Drawing("site_a.mms"), Path.Combine(folder, "site_a.mms"));
            WriteProject(Folder("local2"), (DataShortcutType.Surfaces, "EG", site, 3));
            Answer(Yes);
            // site.dwg is now taken twice, so the copy becomes site_2.dwg; the satellite must be
            // renamed by its file name alone, giving site_2_a.mms, even though the folder is also
            // named site.
            new WorkingDirectory(Folder("local2")).Projects["Site-1"].ImportProject(Opened(new WorkingDirectory(Folder("dms", "work", "Other"))));
            Assert.Contains("Documents/site_2_a.mms", Dms.Documents.Values);
        }

        [Fact]
        public void ExportProject_CopiesDrawingsAndSatellitesAndRewritesPaths()
        {
            DataShortcutProject project = ImportedProject();
            string export = Folder("export");
            DataShortcutProject exported = project.ExportProject(Opened(new WorkingDirectory(export)));
            // The exported project folder takes the package's name, Site, and the drawings go to
            // DataShortcuts_Site beside it.
            Assert.Equal(Path.Combine(export, "Site"), exported.Folder);
            DataShortcut eg = exported.GetDataShortcutByName("EG");
            Assert.Equal(Path.Combine(export, "DataShortcuts_Site", "site.dwg"), eg.Filename);
            Assert.Equal("../DataShortcuts_Site/site.dwg", eg.DWGRelPath);
            // Road1's expected path is built from EG's, which shows that both drawings share one
            // export folder.
            Assert.Equal(eg.Filename.Replace("site.dwg", "road.dwg"), exported.GetDataShortcutByName("Road1").Filename);
            Assert.True(File.Exists(Path.Combine(export, "DataShortcuts_Site", "site_1.grs")));
            Assert.True(File.Exists(Path.Combine(export, "DataShortcuts_Site", "site_a.mms")));
            // The shortcut file itself was rewritten with the new drawing path.
            Assert.Contains(eg.Filename, File.ReadAllText(eg.XmlFilename));

            // DataShortcuts_Site already exists under export2, so the export falls back to
            // DataShortcuts_Site_1.
            string taken = Folder("export2", "DataShortcuts_Site");
            Assert.Equal(Path.Combine(taken + "_1", "site.dwg"),
                project.ExportProject(Opened(new WorkingDirectory(Folder("export2")))).GetDataShortcutByName("EG").Filename);
        }

        [Fact]
        public void DoRepath_MarksDrawingsDeletedInTheDmsAndSaves()
        {
            DataShortcutProject project = DataShortcutProject.OpenByDMSPRJ(ImportedProject().PackageFileName);
            // Nothing is deleted yet, so DoRepath reports no change.
            Assert.False(project.DoRepath());

            // FolderDms counts a document as deleted once its copy under store is gone, so this
            // deletes EG's drawing in the DMS.
            File.Delete(Path.Combine(Temp, "dms", "store", project.GetDataShortcutByName("EG").ReferenceODMAID));
            Assert.True(project.DoRepath());
            DataShortcut eg = project.GetDataShortcutByName("EG");
            Assert.True(eg.IsDeleted);
            // The shortcut file now holds the drawing name with the dms_deleted. prefix, while
            // Road1's drawing is still stored and stays unmarked.
            Assert.Contains("dms_deleted.site.dwg", File.ReadAllText(eg.XmlFilename));
            Assert.False(project.GetDataShortcutByName("Road1").IsDeleted);
        }

        [Fact]
        public void GetDataShortcut_FindsByEachKey()
        {
            DataShortcutProject project = LocalProject();
            DataShortcut eg = project.GetDataShortcutByName("EG");
            string road = Path.Combine(Temp, "drawings", "road.dwg");
            Assert.Same(eg, project.GetDataShortcut(eg.Guid));
            Assert.Same(eg, project.GetDataShortcut(3));
            Assert.Same(eg, project.GetDataShortcut(eg.Filename));
            // Lookup by file name compares only the file name, ignoring folder and case.
            Assert.Same(eg, project.GetDataShortcutByFileName("/other/drawings/SITE.dwg"));
            Assert.Equal("Road1P", project.GetDataShortcutByPathAndName(road, "road1p").Name);
            // Name lookups ignore case and trailing spaces; 824 shows that both the file and the
            // name must match, and 825 that a null path gives null.
            Assert.Equal("Road1", project.GetDataShortcutByFileNameAndName("/x/ROAD.dwg", "Road1 ").Name);
            Assert.Null(project.GetDataShortcut(99));
            Assert.Null(project.GetDataShortcutByName("none"));
            Assert.Null(project.GetDataShortcutByFileNameAndName(road, "EG"));
            Assert.Null(project.GetDataShortcutByPathAndName(null, "EG"));
        }

        [Fact]
        public void UpdateShortcutsRegistration_LeavesDeletedShortcutsOut()
        {
            DataShortcutProject project = ImportedProject();
            Assert.True(project.HaveDmsDatashortcuts());
            Assert.False(LocalProject().HaveDmsDatashortcuts());

            DataShortcut eg = project.GetDataShortcutByName("EG");
            eg.Filename = DataShortcutProject.GeneratePrefixedName(eg.Filename, DataShortcutProject.Deleted_Prefix);
            project.UpdateShortcutsRegistration();
            // With EG marked deleted, its model 3 drops out of the registered references and the
            // other two shortcuts keep 5 and 6.
            Assert.Equal(new ulong[] { 5, 6 }, Dms.References[project.ODMAID].Select(r => r.RefElmID).OrderBy(i => i));
        }

        [Fact]
        public void ExportRelatedDocument_CopiesThroughTheSaveDialogUnlessCancelled()
        {
            DataShortcut eg = ImportedProject().GetDataShortcutByName("EG");
            string target = Path.Combine(Folder("out"), "copy.dwg");
            Answer(Cancel);
            // A cancelled save dialog returns false and writes no file.
            Assert.False(eg.ExportRelatedDocument());
            Assert.False(File.Exists(target));

            Answer(ChooseFile(target));
            Assert.True(eg.ExportRelatedDocument());
            Assert.Equal("drawing site.dwg", File.ReadAllText(target));
            // After a successful copy, the shortcut points at the chosen file.
            Assert.Equal(target, eg.Filename);
        }

        [Fact]
        public void GetDSLocalFileName_LooksAtThePathThenSearchPathsThenAsks()
        {
            DataShortcutProject project = LocalProject();
            string site = Path.Combine(Temp, "drawings", "site.dwg");
            string moved = Path.Combine(Folder("moved"), "road.dwg");
            File.WriteAllText(moved, "");
            List<string> searchPaths = new List<string>();
            // A path that exists comes back as it is, with no prompt and no search path added.
            Assert.Equal(site, project.GetDSLocalFileName(site, searchPaths));

            // The first answer picks the moved file and Yes adds its folder to searchPaths, so the
            // second lookup finds road.dwg there with no further answer.
            Answer(ChooseFile(moved), Yes);
            Assert.Equal(moved, project.GetDSLocalFileName("/gone/road.dwg", searchPaths));
            Assert.Equal(new[] { Path.GetDirectoryName(moved) }, searchPaths);
            Assert.Equal(moved, project.GetDSLocalFileName("/gone/road.dwg", searchPaths).Replace("\\", "/"));
            Answer(Cancel);
            // A name found in no search path, with the dialog cancelled, gives an empty string.
            Assert.Equal("", project.GetDSLocalFileName("/gone/none.dwg", searchPaths));
        }
    }
}
