using System.Collections.Generic;
using System.IO;

namespace CivilDataShortcut
{
	/// <summary>
	/// A folder holding data-shortcut projects: local project folders, or, inside the DMS's
	/// working folder, project packages and the folders they unpack to.
	/// </summary>
	public class WorkingDirectory
	{
		private Dictionary<string, DataShortcutProject> _projects;

		public WorkingDirectory(string folder)
		{
			Folder = folder;
		}

		public string Folder { get; private set; }

		public string DmsFolder
		{
			get
			{
				string baseName;
				return WDManager.Dms.GetDmsLocationByFolderPath(Folder, out baseName);
			}
		}

		/// <summary>The projects by ID, loaded from the folder on first use.</summary>
		public Dictionary<string, DataShortcutProject> Projects
		{
			get
			{
				if (_projects == null)
				{
					_projects = new Dictionary<string, DataShortcutProject>();
					Load();
				}
				return _projects;
			}
		}

		private void Load()
		{
			foreach (string file in Directory.GetFiles(Folder, "*" + DataShortcutProject.Ext))
			{
				Add(DataShortcutProject.CreateDmsFromFile(file, this));
			}
			bool inDms = WDManager.LooksLikeDmsPath(Folder);
			foreach (string folder in Directory.GetDirectories(Folder))
			{
				if (!File.Exists(Path.Combine(folder, "_Shortcuts", "ShortcutsHistory.xml"))) continue;
				if (!inDms)
				{
					Add(DataShortcutProject.CreateLocalFromFolder(folder, this));
				}
				else if (!File.Exists(folder + DataShortcutProject.Ext))
				{
					Add(DataShortcutProject.CreateEmptyDMSProjectFromFolder(folder, this));
				}
			}
		}

		private void Add(DataShortcutProject project)
		{
			if (project != null) _projects[project.ID] = project;
		}
	}
}
