/*
 * Manages a shortcut project that exists both as a folder tree and as a zip package beside it. The
 * folder holds _Shortcuts\ShortcutsHistory.xml plus one XML file per shortcut in type-named
 * subfolders. Unpack, Load and SetMissingModelIds fill the in-memory Guid-keyed map, and Save and
 * Pack write it back, so ReloadProject and UpdatePackage run the round trip in each direction.
 * ImportProject and ExportProject clone the project into another WorkingDirectory, move the
 * referenced drawings into or out of the document store through WDManager.Dms, and rewrite each
 * shortcut's Filename, DWGRelPath and ParentAlignmentPath. UpdateAllDataShortcutDWGs and DoRepath
 * re-resolve drawing paths by model id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace CivilDataShortcut
{
	public class DataShortcutProject
	{
		#region Constants
		public const string Ext = ".CivilDSProj";
		public const string Deleted_Prefix = "dms_deleted.";
		public const string FileDeleted_Prefix = "deleted_";
		public const string DirectoryRemaned_Prefix = "renamed_";
		public const string LastModelIdAttrName = "LastModelId";
		/// <summary>
		/// Added in DecodeURL only so a relative part URI parses as an absolute Uri, and stripped
		/// off again afterwards.
		/// </summary>
		private const string dummyHttpPrefix = @"http://srv";
		/// <summary>
		/// Chunk size for stream copies; CopyStream shrinks the buffer to the file length when the
		/// file is smaller.
		/// </summary>
		private const long BUFFER_SIZE = 4096;
		#endregion

		#region private Fields
		/// <summary>
		/// Keyed by each shortcut's Guid and replaced wholesale by Load and ReloadProject, so a
		/// reference to the previous dictionary goes stale after a reload.
		/// </summary>
		private IDictionary<Guid, DataShortcut> DataShortcuts;
		private string _ODMAID;

		/// <summary>
		/// Looked up from the store by package file name the first time it is empty, then cached;
		/// an empty result is looked up again on every read.
		/// </summary>
		public string ODMAID
		{
			get
			{
				if (String.IsNullOrEmpty(_ODMAID))
				{
					_ODMAID = WDManager.Dms.GetOdmaidByFilename(PackageFileName);
				}
				return _ODMAID;
			}
			private set
			{
				_ODMAID = value;
			}
		}
		public WorkingDirectory WorkingDirectory { get; private set; }

		private string _packageFileName;
		/// <summary>
		/// With no explicit value and a WorkingDirectory set, the path is derived on every read and
		/// never cached. When the derived path equals Folder ignoring case, Ext is appended again
		/// so the package does not collide with the folder: Folder C:\wd\P.CivilDSProj with Name P
		/// gives C:\wd\P.CivilDSProj.CivilDSProj. A non-empty explicit value always wins.
		/// </summary>
		public string PackageFileName
		{
			get
			{
				if (String.IsNullOrEmpty(_packageFileName) && this.WorkingDirectory != null)
				{
					string packageFileName = Path.Combine(this.WorkingDirectory.Folder,Name + Ext);
					if (packageFileName.ToLower()==Folder.ToLower())
					{
						packageFileName += Ext; 
					}
					return packageFileName;
				}
				else
				{
					return _packageFileName;
				}
				
			}
			set { _packageFileName = value; }
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Keeps the text before the first hyphen, or the whole ID when it has none; for example,
		/// "Road-1a2b" gives "Road". A null Id throws.
		/// </summary>
		public static string NameFromID(string Id )
		{
			return Id.Split('-')[0];
		}

		public string Name
		{
			get { return NameFromID(ID); }
		}

		/// <summary>
		/// Filled only by ImportProject: store-side file path mapped to the ODMAID returned by its
		/// import. It is used to reuse that import and to register project associations.
		/// </summary>
		internal Dictionary<string, string> ImportedDocumentsMap { get; private set; }
		public string Folder { get; private set; }
		public string ID { get; private set; }
		public bool IsLocal { get; private set; }

		internal string ProjectInformationPath
		{
			get
			{
				string shortcutsFolder = Path.Combine(Folder, "_Shortcuts");
				return Path.Combine(shortcutsFolder, "ShortcutsHistory.xml");
			}
		}
		#endregion
		#region Constructors&Factory methods
		/// <summary>
		/// Any exception, such as a missing history file or uuid, is swallowed and yields null.
		/// Load must run before SetMissingModelIds; the empty old map means every shortcut without
		/// a model id gets a fresh number.
		/// </summary>
		internal static DataShortcutProject CreateLocalFromFolder(string folder, WorkingDirectory wd)
		{
			try
			{
				WDManager.WriteLog("DataShortcutProject.CreateLocalFromFolder:"+folder);
				DataShortcutProject newProject = new DataShortcutProject();
				newProject.Folder = folder;
				newProject.Load();
				newProject.SetMissingModelIds(new Dictionary<Guid, DataShortcut>());						
				if (String.IsNullOrEmpty(newProject.ID)) return null;
				newProject.IsLocal = true;
				newProject.WorkingDirectory = wd;
				return newProject;
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Loads like the local factory, then packs and imports the package into wd.DmsFolder,
		/// storing the returned string as ODMAID. WorkingDirectory must be assigned before
		/// UpdatePackage because PackageFileName is derived from it here.
		/// </summary>
		internal static DataShortcutProject CreateEmptyDMSProjectFromFolder(string folder, WorkingDirectory wd)
		{
			try
			{
				WDManager.WriteLog("DataShortcutProject.CreateEmptyDMSProjectFromFolder:" + folder);
				DataShortcutProject newProject = new DataShortcutProject();
				newProject.Folder = folder;
				newProject.Load();
				newProject.SetMissingModelIds(new Dictionary<Guid, DataShortcut>());
				if (String.IsNullOrEmpty(newProject.ID)) return null;
				newProject.WorkingDirectory = wd;
				newProject.UpdatePackage();
				newProject.ODMAID = WDManager.Dms.ImportDocument(wd.DmsFolder, newProject.PackageFileName, true, false, false);
				return newProject;
			}
			catch { }
			return null;
		}

		internal static DataShortcutProject CreateDmsFromFile(string fileName, WorkingDirectory wd)
		{
			try
			{
				WDManager.WriteLog("DataShortcutProject.CreateDmsFromFile:" + fileName);
				DataShortcutProject newProject = new DataShortcutProject();
				newProject.PackageFileName = fileName;
				// Folder is the package path without its extension; for example,
				// C:\wd\Road.CivilDSProj gives C:\wd\Road. ReloadProject(true) then unpacks into
				// that folder before loading.
				newProject.Folder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
				newProject.ReloadProject(true);
				newProject.IsLocal = false;
				newProject.WorkingDirectory = wd;
				return newProject;
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Same as CreateDmsFromFile, except the WorkingDirectory is built from the package's own
		/// folder instead of being passed in.
		/// </summary>
		public static DataShortcutProject OpenByDMSPRJ(string fileName)
		{
			try
			{
				WDManager.WriteLog("DataShortcutProject.OpenByDMSPRJ:" + fileName);
				DataShortcutProject newProject = new DataShortcutProject();
				newProject.PackageFileName = fileName;
				newProject.Folder = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
				newProject.ReloadProject(true);
				newProject.IsLocal = false;
				newProject.WorkingDirectory = new WorkingDirectory(Path.GetDirectoryName(fileName));
				return newProject;
			}
			catch { }
			return null;
		}

		private DataShortcutProject()
		{
			ImportedDocumentsMap = new Dictionary<string, string>();
		}

		/// <summary>
		/// Highest model id known to the project, and new shortcuts get the next value. Load reads
		/// it from the history attribute and raises it for any larger shortcut id; Save writes it
		/// back.
		/// </summary>
		int LastModelId = 1;
		/// <summary>
		/// Snapshots the current shortcuts first so that SetMissingModelIds can give a reloaded
		/// shortcut without a model id the id its predecessor had. With updateFromPackege, the
		/// folder is rebuilt from the package before Load reads it.
		/// </summary>
		public void ReloadProject(bool updateFromPackege)
		{
			WDManager.WriteLog("DataShortcutProject.OpenByDMSPRJ:" + (PackageFileName != null ? PackageFileName : "null"));
			Dictionary<Guid, DataShortcut> oldDatashortcuts = new Dictionary<Guid, DataShortcut>();
			if (DataShortcuts != null)
			{ 
				foreach (Guid guid in DataShortcuts.Keys)
				{
					oldDatashortcuts.Add(guid, DataShortcuts[guid]);
				}
			}
			DataShortcuts = new Dictionary<Guid, DataShortcut>();
			if (updateFromPackege)
			{
				Unpack();
			}
			Load();
			SetMissingModelIds(oldDatashortcuts);
		}

		public void UpdatePackage()
		{
			WDManager.WriteLog("DataShortcutProject.UpdatePackage:" + (PackageFileName != null ? PackageFileName : "null"));
			this.Save();
			this.Pack();
		}

		/// <summary>
		/// Uri.ToString unescapes the path; for example, "/_Shortcuts/Surfaces/My%20Surface.xml"
		/// becomes "/_Shortcuts/Surfaces/My Surface.xml".
		/// </summary>
		private string DecodeURL(string relativeUrl)
		{ 
			return new Uri(dummyHttpPrefix + relativeUrl).ToString().Replace(dummyHttpPrefix, "");
		}

		/// <summary>
		/// Clears the target folder by moving it to a sibling with DirectoryRemaned_Prefix
		/// appended, then deleting that sibling; a leftover sibling is removed first. Failures
		/// while clearing are ignored and extraction still proceeds.
		/// </summary>
		private void Unpack()
		{
			WDManager.WriteLog("DataShortcutProject.Unpack:" + (PackageFileName != null ? PackageFileName : "null"));
			string directoryName = Path.GetDirectoryName(this.PackageFileName);
			string targetFolder = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(this.PackageFileName));
			try
			{
				if (Directory.Exists(targetFolder))
				{
					// For C:\wd\Road this gives C:\wd\Roadrenamed_, a sibling rather than a child.
					string movedFolder = Path.GetFullPath(targetFolder) + DirectoryRemaned_Prefix;
					if (Directory.Exists(movedFolder))
					{
						Directory.Delete(movedFolder, true);
					}
					Directory.Move(targetFolder, movedFolder);
					Directory.Delete(movedFolder, true);
				}
			}
			catch { }
			// Each package part is written under Folder using its part URI, so a part
			// "/_Shortcuts/Surfaces/A.xml" lands at Folder + "/_Shortcuts/Surfaces/A.xml".
			// File.Create truncates a leftover file, so none keeps an older, longer tail.
			using (System.IO.Packaging.Package zip = System.IO.Packaging.Package.Open(this.PackageFileName, FileMode.Open, FileAccess.Read))
			{
				foreach (System.IO.Packaging.PackagePart part in zip.GetParts())
				{
					string path = this.Folder + DecodeURL(part.Uri.ToString());
					Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
					using (Stream source = part.GetStream(FileMode.Open, FileAccess.Read))
					{
						using (Stream destination = File.Create(path))
						{
							byte[] buffer = new byte[BUFFER_SIZE];
							int read;
							while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
							{
								destination.Write(buffer, 0, read);
							}
						}
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Throws if the history file, the History/ShortProjectID node or its uuid attribute is
		/// missing; the factories catch this and return null. Only subfolders of _Shortcuts whose
		/// names match a known DataShortcutType are read, and every file in them becomes one
		/// shortcut.
		/// </summary>
		private void Load()
		{
			WDManager.WriteLog("DataShortcutProject.Load:" + (PackageFileName != null ? PackageFileName : "null"));						
			DataShortcuts = new Dictionary<Guid, DataShortcut>();
			string shortcutsFolder = Path.Combine(Folder, "_Shortcuts");
			XmlDocument doc = new XmlDocument();
			doc.Load(ProjectInformationPath);
			XmlNode node = doc.SelectSingleNode("History/ShortProjectID");
			this.ID = node.Attributes["uuid"].Value;
			int modelId = 0;
			// A missing or non-numeric attribute resets the counter to 0, so the counter then
			// comes only from the shortcut files.
			if (node.Attributes[LastModelIdAttrName]!=null && int.TryParse(node.Attributes[LastModelIdAttrName].Value, out modelId))
			{
				this.LastModelId = modelId;
			}
			else
			{
				this.LastModelId = 0;
			}
			if (!Directory.Exists(shortcutsFolder)) return; 

			foreach (string folder in Directory.GetDirectories(shortcutsFolder))
			{
				DataShortcutType type = DataShortcutType.Undefined;
				switch (Path.GetFileName(folder))
				{
					case "Alignments":
						type = DataShortcutType.Alignments;
						break;
					case "PipeNetworks":
						type = DataShortcutType.PipeNetworks;
						break;
					case "PressurePipeNetworks":
						type = DataShortcutType.PressurePipeNetworks;
						break;
					case "Profiles":
						type = DataShortcutType.Profiles;
						break;
					case "Surfaces":
						type = DataShortcutType.Surfaces;
						break;
					case "ViewframeGroups":
						type = DataShortcutType.ViewframeGroups;
						break;
				}
				if (type != DataShortcutType.Undefined)
				{
					foreach (string file in Directory.GetFiles(folder))
					{
						DataShortcut ds = new DataShortcut(type, this);
						ds.Load(Path.Combine(folder, file));
						// Add throws on a repeated Guid, which aborts the whole load.
						DataShortcuts.Add(ds.Guid, ds);
						if (ds.ModelId > this.LastModelId)
						{
							this.LastModelId = ds.ModelId;
						}
					}
				}

			}
		}

		/// <summary>
		/// Works in two passes so that every recovered id raises LastModelId before any new id is
		/// handed out. For example, with LastModelId 5, shortcut A recovering 7 and B having none,
		/// the first pass sets LastModelId to 7 and the second gives B 8.
		/// </summary>
		private void SetMissingModelIds(Dictionary<Guid, DataShortcut> oldDatashortcuts)
		{
			WDManager.WriteLog("DataShortcutProject.SetMissingModelIds:" + (PackageFileName != null ? PackageFileName : "null"));
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				if (ds.ModelId == 0)
				{
					string oldFileName;
					foreach (DataShortcut oldDs in oldDatashortcuts.Values)
					{
						if (oldDs.Name != ds.Name) continue;
						// Deleted_Prefix is removed from the old name so a shortcut marked deleted
						// still matches its reloaded counterpart by file name.
						oldFileName = Path.GetFileName(oldDs.Filename.Replace(DataShortcutProject.Deleted_Prefix,""));
						if (oldFileName.ToLower() == Path.GetFileName(ds.Filename).ToLower())
						{
							ds.ModelId = oldDs.ModelId;
							if (ds.ModelId > this.LastModelId)
							{
								this.LastModelId = ds.ModelId;
							}
							break;
						}
					}
				}
			}
			
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				if (ds.ModelId == 0)
				{
					ds.ModelId = ++LastModelId;
				}
			}
		}

		#region Pack and Save methods
		/// <summary>
		/// Deletes the package and rebuilds it from the files on disk, so Save must run first for
		/// the current state to be included. Each shortcut goes under _Shortcuts\&lt;Type&gt;, and
		/// the enum names match the folder names that Load switches on.
		/// </summary>
		private void Pack()
		{
			WDManager.WriteLog("DataShortcutProject.Pack:" + (PackageFileName != null ? PackageFileName : "null"));						
			if (File.Exists(this.PackageFileName)) File.Delete(this.PackageFileName);
			using (System.IO.Packaging.Package zip = System.IO.Packaging.Package.Open(this.PackageFileName, FileMode.OpenOrCreate))
			{
				AddFileToZip(zip, "_Shortcuts", this.ProjectInformationPath);
				foreach (DataShortcut d in this.DataShortcuts.Values)
				{
					AddFileToZip(zip,
					  System.IO.Path.Combine("_Shortcuts", d.Type.ToString()),
					  d.XmlFilename);
				}
			}
		}

		/// <summary>
		/// A '#' in the file name becomes '_' before the part URI is built, so EG#1.xml is stored
		/// as EG_1.xml. An existing part with the same URI is replaced.
		/// </summary>
		private void AddFileToZip(System.IO.Packaging.Package zip, string path, string fileToAdd)
		{
			string destFilename = ".\\" + System.IO.Path.Combine(path, System.IO.Path.GetFileName(fileToAdd).Replace("#","_")); 
			Uri uri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(destFilename, UriKind.Relative));
			if (zip.PartExists(uri))
			{
				zip.DeletePart(uri);
			}

			System.IO.Packaging.PackagePart part =
				zip.CreatePart(uri, "", System.IO.Packaging.CompressionOption.Normal);
			using (FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read))
			{
				using (Stream dest = part.GetStream())
				{
					CopyStream(fileStream, dest);
				}
			}
		}

		/// <summary>
		/// For an empty file the buffer has length zero, so Read returns 0 at once and nothing is
		/// written.
		/// </summary>
		private static void CopyStream(FileStream inputStream, System.IO.Stream outputStream)
		{

			long bufferSize = (inputStream.Length < DataShortcutProject.BUFFER_SIZE ? inputStream.Length : DataShortcutProject.BUFFER_SIZE);
			byte[] buffer = new byte[bufferSize];
			int bytesRead = 0;
			while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
			{
				outputStream.Write(buffer, 0, bytesRead);
			}
		}

		/// <summary>
		/// Writes each shortcut, then updates only the LastModelId attribute in the existing
		/// history file, which must already exist. Without a History/ShortProjectID element the
		/// history file is left untouched.
		/// </summary>
		public void Save()
		{
			WDManager.WriteLog("DataShortcutProject.Save:" + (PackageFileName != null ? PackageFileName : "null"));						
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				ds.Save();
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(ProjectInformationPath);
			XmlElement node = doc.SelectSingleNode("History/ShortProjectID") as XmlElement;
			if (node != null)
			{
				node.SetAttribute(LastModelIdAttrName, this.LastModelId.ToString());
				doc.Save(this.ProjectInformationPath);
			} 
		}
		#endregion

		#region Public DataShortcut method

		public DataShortcut GetDataShortcut(Guid guid)
		{
			WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName != null ? PackageFileName : "null") + " :" + guid);						
			return DataShortcuts.ContainsKey(guid) ? DataShortcuts[guid] : null;
		}

		/// <summary>
		/// Returns the first shortcut with that model id; 0 matches nothing once SetMissingModelIds
		/// has replaced every 0.
		/// </summary>
		public DataShortcut GetDataShortcut(int modelid)
		{
			WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName != null ? PackageFileName : "null") + " :" + modelid);
			foreach(DataShortcut ds in DataShortcuts.Values)
			{
				if (ds.ModelId == modelid)
				{
					return ds;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches either the relative DWG path or the full file name, exactly and
		/// case-sensitively.
		/// </summary>
		public DataShortcut GetDataShortcut(string referencepath)
		{
			WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName != null ? PackageFileName : "null") + " :" + referencepath);			
			foreach (DataShortcut ds in DataShortcuts.Values)
			{
				if (ds.DWGRelPath == referencepath || ds.Filename == referencepath)
				{
					return ds;
				}
			}
			return null;
		}

		/// <summary>
		/// Exact, case-sensitive name match; when names repeat, the first hit in dictionary order
		/// wins.
		/// </summary>
		public DataShortcut GetDataShortcutByName(string datashortcutName)
		{
			WDManager.WriteLog("DataShortcutProject.GetDataShortcut:" + (PackageFileName != null ? PackageFileName : "null") + " :" + datashortcutName);			
			foreach (DataShortcut ds in DataShortcuts.Values)
			{
				if (ds.Name == datashortcutName)
				{
					return ds;
				}
			}
			return null;
		}

		/// <summary>
		/// Strips everything above the file's parent folder, and goes one level higher when the
		/// parent's name starts with "ver". C:\pw\Dept\Road\design.dwg yields \Road\design.dwg, and
		/// C:\pw\Dept\Road\ver2\design.dwg yields \Road\ver2\design.dwg. A bare name or a file in a
		/// root folder yields "".
		/// </summary>
		public string GetFileNameWithDMSFolder(string sFileName)
		{
			string filefolder = Path.GetDirectoryName(sFileName);
			if (String.IsNullOrEmpty(filefolder))
			{
				return "";
			}
			if (Path.GetFileName(filefolder).ToLower().StartsWith("ver"))
			{
				filefolder = Path.GetDirectoryName(filefolder);
			}
			filefolder = Path.GetDirectoryName(filefolder);
			if (String.IsNullOrEmpty(filefolder))
			{
				return "";
			}
			return Path.GetFullPath(sFileName).Replace(filefolder, "");
		}

		/// <summary>
		/// Prefixes "..", turning \Road\design.dwg into ..\Road\design.dwg; an empty key stays
		/// empty.
		/// </summary>
		public string GetRelativePathForDMSDocument(string sFileName)
		{
			string filefolder = GetFileNameWithDMSFolder(sFileName);
			if (filefolder == "")
			{
				return "";
			}
			return ("..") + filefolder;
		}

		/// <summary>
		/// Compares the folder-plus-name key from GetFileNameWithDMSFolder ignoring case, so files
		/// of the same name in same-named folders under different roots match.
		/// </summary>
		public DataShortcut GetDataShortcutByFileName(string sFileName)
		{
			WDManager.WriteLog("DataShortcutProject.GetDataShortcutByFileName:" + (PackageFileName != null ? PackageFileName : "null") + " :" + sFileName);
			if (String.IsNullOrEmpty(sFileName))
			{
				return null;
			}
			string filefolder = GetFileNameWithDMSFolder(sFileName);
			foreach (DataShortcut ds in DataShortcuts.Values)
			{
				if (GetFileNameWithDMSFolder(ds.Filename).Equals(filefolder, StringComparison.CurrentCultureIgnoreCase))
				{
					return ds;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same folder-plus-name key as GetDataShortcutByFileName and also requires the
		/// shortcut name to match, ignoring case.
		/// </summary>
		public DataShortcut GetDataShortcutByPathAndName(string sFileName, string sName)
		{
			if (String.IsNullOrEmpty(sFileName))
			{
				return null;
			}
			string filefolder = GetFileNameWithDMSFolder(sFileName);
			foreach (DataShortcut ds in DataShortcuts.Values)
			{
				if (GetFileNameWithDMSFolder(ds.Filename).Equals(filefolder, StringComparison.CurrentCultureIgnoreCase) && ds.Name.Equals(sName, StringComparison.CurrentCultureIgnoreCase))
				{
					return ds;
				}
			}
			return null;	
		}

		/// <summary>
		/// Compares bare file names ignoring case, and names after trimming but case-sensitively; a
		/// null sName throws.
		/// </summary>
		public DataShortcut GetDataShortcutByFileNameAndName(string sFileName, string sName)
		{
			if (String.IsNullOrEmpty(sFileName))
			{
				return null;
			}
			string filename = Path.GetFileName(sFileName);
			foreach (DataShortcut ds in DataShortcuts.Values)
			{
				if (sName.Trim() == ds.Name.Trim() 
					&& Path.GetFileName(ds.Filename).ToLower() == filename.ToLower())
				{
					return ds;
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Lists shortcuts whose ReferenceODMAID is not "" and that are not deleted; ImportProject
		/// and UpdateShortcutsRegistration pass this list to RegisterReference.
		/// </summary>
		public IList<DataShortcutRefInfo> GetReferenceInformation()
		{
			IList<DataShortcutRefInfo> Info = new List<DataShortcutRefInfo>();
			foreach (DataShortcut ds in DataShortcuts.Values)
			{
				if (ds.ReferenceODMAID != "" && !ds.IsDeleted)
				{
					Info.Add(ds.RefInfo);
				}
			}
			return Info;
		}

		/// <summary>
		/// Tries the original path, then the same file name in each search folder in order, and
		/// only then shows a file dialog. The caller shares sSearchPathes across calls, so a folder
		/// the user agrees to add is searched for later shortcuts. Returns "" when the dialog is
		/// cancelled.
		/// </summary>
		public string GetDSLocalFileName(string sInitialFileName, List<string> sSearchPathes)
		{
			if (System.IO.File.Exists(sInitialFileName))
			{
				return sInitialFileName;
			}
			string filename = Path.GetFileName(sInitialFileName);
			foreach (string path in sSearchPathes)
			{
				string testFileName = path + "\\" + filename;
				if (System.IO.File.Exists(testFileName))
				{
					return testFileName;
				};
			}
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = LocalizedStrings.DWGFilter;
			ofd.FileName = filename;
			ofd.CheckFileExists = true;
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				if (!sSearchPathes.Contains(Path.GetDirectoryName(ofd.FileName)))
				{
					if (MessageBox.Show(String.Format(LocalizedStrings.QuestionAboutSearchPath, Path.GetDirectoryName(ofd.FileName)), LocalizedStrings.PWCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						sSearchPathes.Add(Path.GetDirectoryName(ofd.FileName));
					}
				}
				return ofd.FileName;
			}
			return "";
		}
		/// <summary>
		/// Clones into newWorkingDirectory, imports each distinct drawing once into the store, and
		/// repoints the shortcuts to the store copies. It then saves, packs and imports the project
		/// package itself. Returns null if the clone fails or the package import returns "".
		/// </summary>
		public DataShortcutProject ImportProject(WorkingDirectory newWorkingDirectory)
		{
			DataShortcutProject newProject = this.Clone(newWorkingDirectory);
			if (newProject == null) return null;

			List<string> sSearchPathes = new List<string>();
			List<string> nonFoundFiles = new List<string>();
			Dictionary<string, string> ImportedDocs = new Dictionary<string, string>();
			string location = "";
			foreach (DataShortcut ds in newProject.DataShortcuts.Values)
			{
				// ImportedDocs maps the original path to the store path, so shortcuts sharing a
				// drawing reuse the first import. ImportedDocumentsMap is keyed by the store path,
				// which is why the lookup follows the reassignment of Filename.
				if (ImportedDocs.ContainsKey(ds.Filename))
				{
					ds.Filename = ImportedDocs[ds.Filename];
					ds.ReferenceODMAID = newProject.ImportedDocumentsMap[ds.Filename];
					continue;
				}
				else if (nonFoundFiles.Contains(ds.Filename)) continue;

				string localFileName=GetDSLocalFileName(ds.Filename, sSearchPathes);
				if (localFileName == "")
				{
					nonFoundFiles.Add(ds.Filename);
					continue;
				}
				// Until the user accepts a save location, each drawing goes through the
				// one-argument import; after that, every drawing goes to the chosen location.
				if (location == "")
				{
					ds.ReferenceODMAID = WDManager.Dms.ImportDocument(localFileName, true);
				}
				else
				{
					ds.ReferenceODMAID = WDManager.Dms.ImportDocument(location, localFileName, true, true, true);
				}
				if (ds.ReferenceODMAID != "")
				{
					ImportedDocs.Add(ds.Filename, WDManager.Dms.GetFilePathByOdmaid(ds.ReferenceODMAID));
					ds.Filename = ImportedDocs[ds.Filename];
					ds.DWGRelPath = GetRelativePathForDMSDocument(Path.GetFullPath(ds.Filename));
					string locPath = Path.GetDirectoryName(localFileName);
					string baseName = Path.GetFileNameWithoutExtension(localFileName);
					// Companion files named <base>_*.grs and <base>_*.mms beside the local drawing
					// are imported too and registered as satellites of the drawing's ODMAID.
					List<string> grsFiles = new List<string>(Directory.GetFiles(locPath, baseName + "_*.grs", SearchOption.TopDirectoryOnly));
					grsFiles.AddRange(Directory.GetFiles(locPath, baseName + "_*.mms", SearchOption.TopDirectoryOnly));
					string newDSBaseName = Path.GetFileNameWithoutExtension(ds.Filename);
					if (grsFiles.Count > 0)
					{
						string dmsBaseName;
						string satLoc = WDManager.Dms.GetDmsLocationByFolderPath(ds.Filename, out dmsBaseName);
						foreach (string grsFile in grsFiles)
						{
							string importFrom = grsFile;
							// When the store copy has a new base name, each companion is first
							// copied to the temp folder under that name; base road, new base
							// road_1 and road_EG.grs give road_1_EG.grs.
							if (baseName != newDSBaseName)
							{
								string grsFileName = Path.GetFileName(grsFile);
								int grsBaseNameIndex = grsFileName.IndexOf(baseName,StringComparison.CurrentCultureIgnoreCase);
								if (grsBaseNameIndex == -1)
								{
									WDManager.WriteError("Could not identify GRS/MMS reference.");
									continue;
								}
								string tmpFile = Path.GetTempPath() + newDSBaseName + grsFileName.Substring(grsBaseNameIndex + baseName.Length);
								File.Copy(grsFile, tmpFile, true);
								importFrom = tmpFile;
							}
							string satodmaid = WDManager.Dms.ImportDocument(satLoc, importFrom, true, true, true);
							if (!String.IsNullOrEmpty(satodmaid))
							{
								WDManager.Dms.RegisterSatellite(ds.ReferenceODMAID, satodmaid);
							}
						}
					}

					// Asked only after a successful import while no location is set; the out
					// argument overwrites baseName, which is declared anew for each shortcut.
					if (location == "" && MessageBox.Show(String.Format(LocalizedStrings.QuestionAboutSavePath, WDManager.Dms.GetDmsLocationByFolderPath(ds.Filename, out baseName)), LocalizedStrings.PWCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						location = WDManager.Dms.GetDmsLocationByFolderPath(ds.Filename, out baseName);
					}
				}
				else
				{
					nonFoundFiles.Add(ds.Filename);
					continue;
				}
				// Only the first shortcut for a store path adds an entry; later ones take the
				// reuse branch at the top of the loop.
				if (!newProject.ImportedDocumentsMap.ContainsKey(ds.Filename))
				{
					newProject.ImportedDocumentsMap.Add(ds.Filename, ds.ReferenceODMAID);
				}
			}
			// A separate pass, because a parent alignment's drawing may be imported after the
			// shortcut that points to it.
			foreach (DataShortcut ds in newProject.DataShortcuts.Values)
			{
				string parPath = ds.ParentAlignmentPath;
				if (!String.IsNullOrEmpty(parPath) && ImportedDocs.ContainsKey(parPath))
				{
					ds.ParentAlignmentPath = ImportedDocs[parPath];
				}
			}

			// Save must precede Pack so the package holds the rewritten shortcut files.
			newProject.Save();
			newProject.Pack();
			newProject.ODMAID = WDManager.Dms.ImportDocument(newWorkingDirectory.DmsFolder, newProject.PackageFileName, true, false, false);
			if (newProject.ODMAID == "") return null;
			// Each imported drawing is associated with the new package's ODMAID and then unlocked.
			WDManager.Dms.RegisterReference(newProject.ODMAID, newProject.GetReferenceInformation());
			foreach (string docReferencedID in newProject.ImportedDocumentsMap.Values)
			{
				WDManager.Dms.RegisterProjectAssotiation(newProject.ODMAID, docReferencedID);
				WDManager.Dms.UnlockDocumentSilent(docReferencedID);

			}
			newWorkingDirectory.Projects.Add(newProject.ID, newProject);
			return newProject;
		}

		public void UpdateShortcutsRegistration()
		{
			WDManager.WriteLog("DataShortcutProject.UpdateShortcutsRegistration:" + (PackageFileName != null ? PackageFileName : "null"));			
			WDManager.Dms.RegisterReference(this.ODMAID, this.GetReferenceInformation());
		}

		/// <summary>
		/// Creates DataShortcuts_&lt;Name&gt; under the working directory, or the first free
		/// numbered variant. With DataShortcuts_Road and DataShortcuts_Road_1 both present, it
		/// creates DataShortcuts_Road_2.
		/// </summary>
		private string GetFolderForDataShortcuts()
		{
			string folder = Path.Combine(this.WorkingDirectory.Folder, "DataShortcuts_" + this.Name);
			if (!Directory.Exists(folder))
			{
				return Directory.CreateDirectory(folder).FullName;
			}
			int i = 1;
			while (true)
			{
				string testFolder = folder + "_" + i.ToString();
				if (!Directory.Exists(testFolder))
				{
					return Directory.CreateDirectory(testFolder).FullName;
				}
				i++;
			}
		}

		/// <summary>
		/// Clones into newWorkingDirectory, refreshes drawing paths from the store, then copies
		/// each existing drawing and its .grs/.mms companions into a new local folder, repointing
		/// Filename and DWGRelPath. A shortcut whose file is missing keeps its old path. Returns
		/// null only when the clone fails.
		/// </summary>
		public DataShortcutProject ExportProject(WorkingDirectory newWorkingDirectory)
		{
			DataShortcutProject newProject = this.Clone(newWorkingDirectory);
			if (newProject == null) return null;
			
			newProject.UpdateAllDataShortcutDWGs();

			string location = newProject.GetFolderForDataShortcuts();
			Dictionary<string, string> replacementDictionary = new Dictionary<string, string>();
			foreach (DataShortcut ds in newProject.DataShortcuts.Values)
			{
				string filename = Path.GetFullPath(ds.Filename);
				if (!File.Exists(filename)) continue;
				// A drawing already copied for an earlier shortcut is reused instead of being
				// copied again.
				if (replacementDictionary.ContainsKey(filename))
				{
					ds.Filename = replacementDictionary[filename];
					ds.DWGRelPath = ("..")+Path.GetFullPath(replacementDictionary[filename]).Remove(0, Path.GetDirectoryName(Path.GetDirectoryName(replacementDictionary[filename])).Length);
					ds.Save();
					continue;
				}
				string newFileName = Path.Combine(location, Path.GetFileName(filename));
				// A name clash moves this file, and all later ones, into a freshly created
				// numbered folder, so the drawing copy never lands on an existing file.
				if (File.Exists(newFileName)) 
				{
					location = newProject.GetFolderForDataShortcuts();
					newFileName = Path.Combine(location, Path.GetFileName(filename));
				}
				string locPath = Path.GetDirectoryName(filename);
				List<string> grsFiles = new List<string>(Directory.GetFiles(locPath, Path.GetFileNameWithoutExtension(filename) + "_*.grs", SearchOption.TopDirectoryOnly));
				grsFiles.AddRange(Directory.GetFiles(locPath, Path.GetFileNameWithoutExtension(filename) + "_*.mms", SearchOption.TopDirectoryOnly));
				foreach (string grsFilename in grsFiles)
				{
					string grsTargetName=Path.Combine(location, Path.GetFileName(grsFilename));
					File.Copy(grsFilename, grsTargetName);
				}
				File.Copy(filename, newFileName);
				ds.Filename = newFileName;
				replacementDictionary.Add(filename, newFileName);
				// DWGRelPath keeps the last two levels: C:\wd\DataShortcuts_Road\a.dwg gives
				// ..\DataShortcuts_Road\a.dwg.
				string locLocation = Path.GetDirectoryName(Path.GetDirectoryName(newFileName));
				ds.DWGRelPath = ("..") + Path.GetFullPath(newFileName).Remove(0, locLocation.Length);
				ds.Save();
			}
			foreach (DataShortcut ds in newProject.DataShortcuts.Values)
			{
				string parPath = ds.ParentAlignmentPath;
				if (!String.IsNullOrEmpty(parPath) && replacementDictionary.ContainsKey(parPath))
				{
					ds.ParentAlignmentPath = replacementDictionary[parPath];
					ds.Save();
				}
			}
			newWorkingDirectory.Projects.Add(newProject.ID, newProject);
			return newProject;
		}

		/// <summary>
		/// Copies the ID, IsLocal, ODMAID and model-id counter, clones every shortcut against the
		/// new project, and copies the history file. Folder moves under the new working directory;
		/// for example, C:\old\Road with old root C:\old and new root D:\new becomes D:\new\Road.
		/// It is forced to &lt;new root&gt;\&lt;Name&gt; when the relative folder differs from
		/// Name. Returns null only if the history copy fails.
		/// </summary>
		internal DataShortcutProject Clone(WorkingDirectory newWorkingDirectory)
		{
			DataShortcutProject newProject = new DataShortcutProject();
			newProject.LastModelId = this.LastModelId;
			newProject.ID = this.ID;
			newProject.IsLocal = this.IsLocal;
			newProject.ODMAID = this.ODMAID;
			newProject.WorkingDirectory = newWorkingDirectory;
			newProject.DataShortcuts = new Dictionary<Guid, DataShortcut>();
			newProject.Folder = this.Folder.Replace(this.WorkingDirectory.Folder, newWorkingDirectory.Folder);
			string foldername=newProject.Folder.Replace(newWorkingDirectory.Folder, "").Trim('\\', '/');
			if (foldername != newProject.Name)
			{
				newProject.Folder = Path.Combine(newWorkingDirectory.Folder, newProject.Name);
			}
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				DataShortcut newDs = ds.Clone(newProject);
				newProject.DataShortcuts.Add(newDs.Guid, newDs);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(newProject.ProjectInformationPath));
			try
			{
				File.Copy(this.ProjectInformationPath, newProject.ProjectInformationPath, true);
			}
			catch
			{
				return null;
			}
			return newProject;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// With Deleted_Prefix, C:\pw\Road\a.dwg gives C:\pw\Road\dms_deleted.a.dwg.
		/// </summary>
		public static string GeneratePrefixedName(string pathName, string prefix)
		{
			return Path.GetDirectoryName(pathName) + "\\" + prefix + Path.GetFileName(pathName);
		}

		/// <summary>
		/// Returns false at once for a local project. Otherwise each shortcut's current ODMAID is
		/// looked up by project ODMAID and model id, and the document is copied out once per
		/// ODMAID, with results cached in pathsById. Filename and DWGRelPath then move to the
		/// returned path. When no path comes back, the shortcut is marked deleted by prefixing its
		/// file name and clearing ReferenceODMAID. The result says whether anything needs saving.
		/// </summary>
		public bool UpdateAllDataShortcutDWGs()
		{
			WDManager.WriteLog("Enter DataShortcutProject.UpdateAllDataShortcutDWGs:" + (PackageFileName != null ? PackageFileName : "null"));
			if (IsLocal)
			{
				WDManager.WriteLog("Leave DataShortcutProject.UpdateAllDataShortcutDWGs:" + (PackageFileName != null ? PackageFileName : "null"));
				return false;
			}
			bool needToSave = false;
			Dictionary<string, string> pathsById = new Dictionary<string, string>(); //odmaid -> path
			Dictionary<string, string> pathsByName = new Dictionary<string, string>(); //DMS folder name -> path
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				string newODMAID = WDManager.Dms.GetOdmaidByReferenceId(this.ODMAID, (ulong)ds.ModelId);
				if (String.IsNullOrEmpty(newODMAID))
				{
					WDManager.WriteLog("Datashortcut is not found in project set:" + ds.Name);
				}				
				// An empty lookup keeps the existing ReferenceODMAID, so the copy-out below still
				// tries it.
				if (!String.IsNullOrEmpty(newODMAID) && newODMAID != ds.ReferenceODMAID)
				{
					ds.ReferenceODMAID = newODMAID;
				}
				if (ds.ReferenceODMAID != "")
				{
					string filepath = pathsById.ContainsKey(ds.ReferenceODMAID) ? pathsById[ds.ReferenceODMAID] : WDManager.Dms.CopyOutDocument(ds.ReferenceODMAID);
					if (!pathsById.ContainsKey(ds.ReferenceODMAID))
					{
						// A failed copy-out is cached as null, so later shortcuts on the same
						// ODMAID also take the deleted branch.
						pathsById.Add(ds.ReferenceODMAID, String.IsNullOrEmpty(filepath) ? null : filepath.ToLower());
					}
					if (String.IsNullOrEmpty(filepath))
					{
						if (String.IsNullOrEmpty(ds.Filename)) continue;
						// An already deleted shortcut keeps its name, so the prefix is never added
						// twice.
						filepath = ds.IsDeleted ? ds.Filename : GeneratePrefixedName(ds.Filename, DataShortcutProject.Deleted_Prefix);
						ds.ReferenceODMAID = "";
						WDManager.WriteLog("Marked as deleted because not found by ODMAID on PW: "+ds.Name);
					}
					if (filepath.ToLower() != ds.Filename.ToLower())
					{
						ds.Filename = filepath;
						ds.DWGRelPath = GetRelativePathForDMSDocument(ds.Filename);
						WDManager.WriteLog("Path updated for:" + ds.Name + " new path is:" + ds.Filename);
						needToSave = true;
					}
					// Records the resolved path under its folder-plus-name key so that parent
					// alignment paths can be matched even when their root differs.
					string nameKey = GetFileNameWithDMSFolder(ds.Filename).ToLower();
					if (!pathsByName.ContainsKey(nameKey))
					{
						pathsByName.Add(nameKey, ds.Filename);
					}
				}
				else if (String.IsNullOrEmpty(newODMAID) && WDManager.LooksLikeDmsPath(ds.Filename) && !ds.IsDeleted)
				{
					// Reached when no ODMAID is known at all and the path is recognized by
					// LooksLikeDmsPath.
					ds.Filename = GeneratePrefixedName(ds.Filename, DataShortcutProject.Deleted_Prefix);
					ds.DWGRelPath = GetRelativePathForDMSDocument(ds.Filename);
					WDManager.WriteLog("Marked as deleted because source document not found: " + ds.Name + " new path is:" + ds.Filename);
					needToSave = true;
				}
			}
			// Parent alignment paths are fixed in a second pass, after every drawing path has been
			// resolved.
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				string parPath = ds.ParentAlignmentPath;
				if (!String.IsNullOrEmpty(parPath))
				{
					string nameKey = GetFileNameWithDMSFolder(parPath).ToLower();
					if (pathsByName.ContainsKey(nameKey) && parPath != pathsByName[nameKey])
					{
						ds.ParentAlignmentPath = pathsByName[nameKey];
						needToSave = true;
					}
				}
			}
			WDManager.WriteLog("Leave DataShortcutProject.UpdateAllDataShortcutDWGs:" + (PackageFileName != null ? PackageFileName : "null"));
			return needToSave;
		}

		public bool IsEmpty { get { return DataShortcuts.Count == 0; } }

		/// <summary>
		/// True as soon as any shortcut's file path is recognized by WDManager.LooksLikeDmsPath.
		/// </summary>
		public bool HaveDmsDatashortcuts()
		{
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				if (WDManager.LooksLikeDmsPath(ds.Filename))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reloads from the package and resolves paths. Only when something changed does it save
		/// the files and reload from the folder without unpacking, so memory matches disk; it does
		/// not call Pack.
		/// </summary>
		public bool DoRepath()
		{
			WDManager.WriteLog("Enter DataShortcutProject.DoRepath:" + (PackageFileName != null ? PackageFileName : "null"));
			this.ReloadProject(true);
			bool projectWasChanged = this.UpdateAllDataShortcutDWGs();
			if (projectWasChanged)
			{
				this.Save();
				this.ReloadProject(false);
				WDManager.WriteLog("Leave DataShortcutProject.DoRepath:" + (PackageFileName != null ? PackageFileName : "null changed"));
				return true;
			}
			else
			{
				WDManager.WriteLog("Leave DataShortcutProject.DoRepath:" + (PackageFileName != null ? PackageFileName : "null not changed"));
				return false;
			}
		}

		public int DSCount 
		{ 
			get
			{
				return this.DataShortcuts.Count;
			}
		}

		/// <summary>
		/// One header line with the ID, then one line per shortcut with its name and file path.
		/// </summary>
		internal string ToStringExtended()
		{
			string res = ID + " :\n";
			foreach (DataShortcut ds in this.DataShortcuts.Values)
			{
				res += ds.Name + "(" + ds.Filename + ") \n";
			}
			return res;
		}
	}
}
