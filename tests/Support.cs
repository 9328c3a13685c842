using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CivilDataShortcut;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Temp folders, a DMS stand-in as the plug-in's connection, project files and dialog answers.</summary>
    public abstract class Support
    {
        protected readonly string Temp = Path.Combine(Path.GetTempPath(), "dms-tests", Guid.NewGuid().ToString("N"));
        protected readonly FolderDms Dms;

        protected Support()
        {
            Dms = new FolderDms(Path.Combine(Temp, "dms"));
            WDManager.Dms = Dms;
        }

        protected string Folder(params string[] parts)
        {
            string folder = Path.Combine(new[] { Temp }.Concat(parts).ToArray());
            Directory.CreateDirectory(folder);
            return folder;
        }

        protected string Drawing(string name)
        {
            string file = Path.Combine(Folder("drawings"), name);
            File.WriteAllText(file, "drawing " + name);
            return file;
        }

        /// <summary>Writes project folder/Site (ID Site-1) with shortcuts given as type, name, drawing and model id (0: none).</summary>
        protected static void WriteProject(string folder, params (DataShortcutType type, string name, string file, int modelId)[] shortcuts)
        {
            string shortcutsFolder = Path.Combine(folder, "Site", "_Shortcuts");
            Directory.CreateDirectory(shortcutsFolder);
            File.WriteAllText(Path.Combine(shortcutsFolder, "ShortcutsHistory.xml"), "<History><ShortProjectID uuid=\"Site-1\"/></History>");
            foreach (var s in shortcuts)
            {
                string typeFolder = Path.Combine(shortcutsFolder, s.type.ToString());
                Directory.CreateDirectory(typeFolder);
                string modelId = s.modelId == 0 ? "" : " ModelId=\"" + s.modelId + "\"";
                File.WriteAllText(Path.Combine(typeFolder, s.name + "_" + Guid.NewGuid().ToString("N") + ".xml"),
                    "<ProjectInfo><Shortcuts><Shortcut name=\"\"><DwgRelPath path=\"\"/><Criteria><File name=\"" + s.file + "\"" + modelId +
                    "/><Object name=\"" + s.name + "\"/></Criteria></Shortcut></Shortcuts></ProjectInfo>");
            }
        }

        /// <summary>A surface EG on site.dwg (with a .grs and a .mms satellite) and an alignment and its profile on road.dwg.</summary>
        protected void WriteSiteProject(string folder)
        {
            string site = Drawing("site.dwg");
            Drawing("site_1.grs");
            Drawing("site_a.mms");
            string road = Drawing("road.dwg");
            WriteProject(folder, (DataShortcutType.Surfaces, "EG", site, 3), (DataShortcutType.Alignments, "Road1", road, 0),
                (DataShortcutType.Profiles, "Road1P", road, 5));
        }

        protected DataShortcutProject LocalProject()
        {
            string folder = Folder("local");
            WriteSiteProject(folder);
            return new WorkingDirectory(folder).Projects["Site-1"];
        }

        protected WorkingDirectory DmsWorkingDirectory()
        {
            return new WorkingDirectory(Folder("dms", "work", "Projects"));
        }

        /// <summary>An empty working directory, opened as the user has it open before importing or exporting into it.</summary>
        protected WorkingDirectory Opened(WorkingDirectory wd)
        {
            Assert.Empty(wd.Projects);
            return wd;
        }

        /// <summary>The site project imported into the DMS, the location question answered yes.</summary>
        protected DataShortcutProject ImportedProject()
        {
            DataShortcutProject local = LocalProject();
            Answer(Yes);
            return local.ImportProject(Opened(DmsWorkingDirectory()));
        }

        protected static readonly Action<Form> Yes = form => form.DialogResult = DialogResult.Yes;
        protected static readonly Action<Form> Cancel = form => form.DialogResult = DialogResult.Cancel;

        /// <summary>Fills a file dialog's name box and clicks its Save or Open button.</summary>
        protected static Action<Form> ChooseFile(string file)
        {
            return form =>
            {
                List<Control> controls = form.Controls.Cast<Control>().ToList();
                controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                controls.OfType<Button>().Single(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
        }

        /// <summary>How many dialogs the last Answer call has seen.</summary>
        protected int Answered;
        private static Timer answering;

        /// <summary>Answers the next modal dialogs, in order, from a timer on this thread; any further dialog is cancelled.</summary>
        protected void Answer(params Action<Form>[] answers)
        {
            answering?.Dispose();
            Answered = 0;
            HashSet<Form> seen = new HashSet<Form>();
            answering = new Timer { Interval = 100 };
            answering.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Modal && !seen.Contains(f));
                if (form == null) return;
                seen.Add(form);
                (Answered < answers.Length ? answers[Answered] : Cancel)(form);
                Answered++;
            };
            answering.Start();
        }
    }
}
