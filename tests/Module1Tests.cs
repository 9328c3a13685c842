/*
 * Drives Module1's static entry points from tests that each inherit Support, whose constructor
 * sets WDManager.Dms before any test body runs. The areas covered are assembly resolution in a
 * separate AppDomain, ribbon state following the DMS connection, sheet-set database closing,
 * one-shot flags, search-path lookup, dialog child lookup by control ID, underlay form handling
 * and ODMA array lifetime. Window builds the Win32 windows that Module1 walks, giving each one a
 * caption, a parent and a control ID.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CivilDataShortcut;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs inside a second AppDomain, a host whose application folder is elsewhere, and loads the
    /// plug-in from its own folder as the host does.
    /// </summary>
    public class ResolverProbe : MarshalByRefObject
    {
        /// <summary>
        /// Set by LoadPlugIn in the probe's own domain, so Call fails until LoadPlugIn has run.
        /// </summary>
        private Type module1;

        public void LoadPlugIn(string path) { module1 = Assembly.LoadFrom(path).GetType("Module1"); }

        /// <summary>
        /// Only static non-public methods with no parameters can be called, since Invoke gets null
        /// arguments.
        /// </summary>
        public void Call(string method) { module1.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null); }

        public bool CanLoad(string name)
        {
            try
            {
                // Load by name only finds assemblies the domain can probe or that an
                // AssemblyResolve handler supplies, so this reports whether a resolver is hooked.
                Assembly.Load(name);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
    }

    public unsafe class Module1Tests : Support
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern HWND__* CreateWindowExW(int exStyle, string className, string windowName, int style, int x, int y,
            int width, int height, HWND__* parent, IntPtr id, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(HWND__* hWnd);

        /// <summary>
        /// The ID goes in the hMenu slot, which Windows uses as the control ID for child windows;
        /// with no parent and ID 0, the window is top-level.
        /// </summary>
        private static HWND__* Window(string caption, HWND__* parent = null, int id = 0)
        {
            return CreateWindowExW(0, "", caption, 0, 0, 0, 0, 0, parent, new IntPtr(id), IntPtr.Zero, IntPtr.Zero);
        }

        [Fact]
        public void AssemblyResolver_LoadsAssembliesBesideThePlugInWhileHooked()
        {
            // Tests.dll and the plug-in DLLs go to separate folders, and the host folder stays
            // empty, so no probing path holds the plug-in's dependencies.
            string tests = Path.GetDirectoryName(typeof(ResolverProbe).Assembly.Location), probeFolder = Folder("probe"), plugIn = Folder("plugin");
            File.Copy(Path.Combine(tests, "Tests.dll"), Path.Combine(probeFolder, "Tests.dll"));
            foreach (string name in new[] { "ODMAManagedArx.dll", "CivilDataShortcut.dll", "Stubs.dll" })
            {
                File.Copy(Path.Combine(tests, name), Path.Combine(plugIn, name));
            }
            AppDomain host = AppDomain.CreateDomain("host", null, new AppDomainSetup { ApplicationBase = Folder("host") });
            try
            {
                // ResolverProbe is a MarshalByRefObject, so this returns a proxy and every probe
                // call runs inside the host domain.
                ResolverProbe probe = (ResolverProbe)host.CreateInstanceFromAndUnwrap(Path.Combine(probeFolder, "Tests.dll"), typeof(ResolverProbe).FullName);
                probe.LoadPlugIn(Path.Combine(plugIn, "ODMAManagedArx.dll"));
                // Before the resolver is hooked, an assembly beside the plug-in cannot be
                // resolved.
                Assert.False(probe.CanLoad("CivilDataShortcut"));
                probe.Call("AssemblyResolverInitialise");
                Assert.True(probe.CanLoad("CivilDataShortcut"));
                probe.Call("AssemblyResolverUninitialise");
                // After unhooking, another plug-in-folder assembly must fail to resolve again.
                Assert.False(probe.CanLoad("Stubs"));
            }
            finally
            {
                // Unloading in finally releases the domain even when an assertion fails.
                AppDomain.Unload(host);
            }
        }

        [Fact]
        public void Ribbon_HasOneVisibleTabEnabledWhileTheDmsIsConnected()
        {
            Module1.InitializeRibbon();
            // The second call must not add a second tab, which Assert.Single checks.
            Module1.InitializeRibbon();
            Module1.ShowRibbon();
            Host.RibbonTab tab = Assert.Single(Host.Ribbon.Tabs);
            Assert.True(tab.IsVisible);
            Assert.True(tab.IsEnabled);
            // Clearing the connection and raising the update event disables the tab, and restoring
            // Support's Dms enables it again.
            WDManager.Dms = null;
            Module1.RaiseDmsUpdateEvent();
            Assert.False(tab.IsEnabled);
            WDManager.Dms = Dms;
            Module1.RaiseDmsUpdateEvent();
            Assert.True(tab.IsEnabled);
            Module1.UninitializeRibbon();
            Assert.Empty(Host.Ribbon.Tabs);
        }

        [Fact]
        public void SheetSets_AreClosedAndReleasedOnceTheManagerRuns()
        {
            string first = Path.Combine(Folder("sheets"), "a.dst"), second = Path.Combine(Folder("sheets"), "b.dst");
            File.WriteAllText(first, "");
            File.WriteAllText(second, "");
            Host.SheetSetManager.Open(first);
            Host.SheetSetManager.Open(second);
            // Pins the strings so their characters can be passed as char pointers.
            fixed (char* a = first, b = second, id = "doc-b")
            {
                // The Sheet Set Manager window has not been handled yet, so neither close call has
                // any effect.
                Module1.CloseDeleteDatabase(a);
                Module1.CloseAllSheetSetDatabases(true);
                Assert.Equal(2, Host.SheetSetManager.Databases.Count);
                Assert.True(File.Exists(first));

                Module1.HandleSheetSetDialogWindow(null, Window("Sheet Set Manager"));
                // Pairs b's path with ODMA id "doc-b", so closing b unlocks that document, while a
                // has no pair and is absent from Unlocked.
                Module1.AddFileNameToOdmaIdPair(b, id);
                // Now a's database is closed and its file is deleted.
                Module1.CloseDeleteDatabase(a);
                Assert.Equal(second, Assert.Single(Host.SheetSetManager.Databases).FileName);
                Assert.False(File.Exists(first));
                Module1.CloseAllSheetSetDatabases(true);
                Assert.Empty(Host.SheetSetManager.Databases);
                Assert.Equal(new[] { "doc-b" }, Dms.Unlocked);
            }
        }

        [Fact]
        public void Flags_DstReopeningIsTakenOnceAndLocalDstOpeningIsKept()
        {
            Module1.SetDstReopening(true);
            // The reopening flag is consumed by the first take, and the local-opening flag below
            // stays set until it is cleared.
            Assert.True(Module1.TakePendingFlag());
            Assert.False(Module1.TakePendingFlag());
            Module1.SetLocalDstOpening(true);
            Assert.True(Module1.IsLocalDstOpening());
            Module1.SetLocalDstOpening(false);
            Assert.False(Module1.IsLocalDstOpening());
        }

        [Fact]
        public void FindFile_ReturnsTheFullPathFromTheSearchPath()
        {
            string folder = Folder("support");
            File.WriteAllText(Path.Combine(folder, "plot.cfg"), "");
            // The entries are separated by ':', and the first one does not exist, so the lookup
            // has to go on to the next entry.
            Environment.SetEnvironmentVariable("HOST_SEARCH_PATH", "/nonexistent:" + folder);
            a.od buffer;
            fixed (char* name = "plot.cfg")
            {
                // 0 means found with the full path written to buffer.path, and -1 means not found.
                Assert.Equal(0, Module1.FindFile(name, &buffer));
            }
            Assert.Equal(Path.Combine(folder, "plot.cfg"), new string(buffer.path));
            fixed (char* name = "missing.cfg")
            {
                Assert.Equal(-1, Module1.FindFile(name, &buffer));
            }
        }

        [Fact]
        public void GetTreePanelItem_FindsTheItemBesideTheTreeOrNull()
        {
            HWND__* dialog = Window("Sheet Set Manager");
            HWND__* tree = Window("", Window("", dialog));
            // The tree's grandparent is the dialog, and the item is control 30140 inside the
            // dialog's child 30130, so the lookup climbs two levels and descends by these IDs.
            HWND__* item = Window("", Window("", dialog, 30130), 30140);
            Assert.True(Module1.GetTreePanelItem(tree) == item);
            // A chain with no such IDs gives null.
            Assert.True(Module1.GetTreePanelItem(Window("", Window("", Window("")))) == null);
        }

        [Fact]
        public void UnderlayForms_RefreshTheDmsCopyAndClosePublishPromptsOnlyWhenDisabled()
        {
            string id = Dms.ImportDocument(Drawing("base.dwg"), false);
            string workingCopy = Dms.GetFilePathByOdmaid(id);
            File.WriteAllText(workingCopy, "stale");
            HWND__* underlay = Window("Attach PDF Underlay");
            // Control 1152 carries the DMS working copy path, and processing overwrites the stale
            // copy with the imported drawing's contents.
            Window(workingCopy, underlay, 1152);
            Assert.True(Module1.IsUnderlayFormRecognized(underlay));
            Module1.ProcessUnderlayForm(underlay);
            Assert.Equal("drawing base.dwg", File.ReadAllText(workingCopy));

            HWND__* prompt = Window("Publish - Save Sheet List");
            // The publish prompt is recognized only while DisablePublishSaveConfirmation(true) is
            // in effect, and processing it destroys the window.
            Assert.False(Module1.IsUnderlayFormRecognized(prompt));
            Module1.DisablePublishSaveConfirmation(true);
            Assert.True(Module1.IsUnderlayFormRecognized(prompt));
            Module1.ProcessUnderlayForm(prompt);
            Assert.False(IsWindow(prompt));
            Module1.DisablePublishSaveConfirmation(false);
            // An unrelated caption is not recognized.
            Assert.False(Module1.IsUnderlayFormRecognized(Window("Options")));
        }

        [Fact]
        public void OdmaArrays_AreHeldReturnedAndFreedOnce()
        {
            pz slot;
            *(long*)&slot = 1234;
            // The slot's first eight bytes are nonzero beforehand, so the null read below shows
            // that InitOdmaArray clears it.
            Assert.True(Module1.InitOdmaArray(&slot) == &slot);
            Assert.True(Module1.GetOdmaArray(&slot) == null);
            char* array = (char*)Marshal.AllocHGlobal(16);
            *Module1.GetOdmaArrayOutPointer(&slot) = array;
            Assert.True(Module1.GetOdmaArray(&slot) == array);
            Module1.FreeOdmaArray(&slot);
            Assert.True(Module1.GetOdmaArray(&slot) == null);
            // A second free on an already cleared slot is tolerated.
            Module1.FreeOdmaArray(&slot);

            *Module1.GetOdmaArrayOutPointer(&slot) = (char*)Marshal.AllocHGlobal(16);
            // Asking for the out pointer again clears the array the slot held.
            Module1.GetOdmaArrayOutPointer(&slot);
            Assert.True(Module1.GetOdmaArray(&slot) == null);
        }
    }
}
