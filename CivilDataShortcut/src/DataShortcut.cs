/*
 * Reads and writes one civil data shortcut XML file, keeping its shortcut name, source file, model
 * id, drawing relative path and parent alignment link as properties, and finds the referenced
 * document's ODMA id through WDManager.Dms. Load must run first: it sets XmlFilename, takes Guid
 * from the file name and fills the properties from the ProjectInfo/Shortcuts/Shortcut node. Save
 * reopens that same file and writes the properties back into nodes that already exist. Clone
 * copies the properties and the XML file into another project's folder.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace CivilDataShortcut
{
    public class DataShortcutRefInfo
    {
        public int MasterModelID { get; set; }
        public int ModelID { get; set; }
        public String ReferenceODMAID { get; set; }
        public UInt64 RefElmID { get; set; }

    }
    public class DataShortcut
    {
        /// <summary>
        /// Cache behind ReferenceODMAID; while it is null or empty, the getter runs the lookups
        /// again.
        /// </summary>
        public String _referenceODMAID;

        public DataShortcutProject Project
        {
            get; private set;
        }

        internal DataShortcut(DataShortcutType type, DataShortcutProject prj, int modelId)
        {
            this.Type = type;
            this.ModelId = modelId;
            this.Project = prj;
        }

        /// <summary>
        /// ModelId stays 0 here until Load reads a ModelId attribute or Clone copies one.
        /// </summary>
        internal DataShortcut(DataShortcutType type, DataShortcutProject prj)
        {
            this.Type = type;
            this.Project = prj;
        }
        public String XmlFilename  { get; private set;}
        public void Load(String xmlFile)
        {
            this.XmlFilename = xmlFile;
            {
                // The Guid text sits between the last '_' and the last '.', so "Road_<32 hex
                // digits>.xml" yields those 32 digits. With no '_' the Guid stays empty, and
                // malformed text makes new Guid throw.
                var idx = this.XmlFilename.LastIndexOf("_");
                var idx1 = this.XmlFilename.LastIndexOf(".");
                var guidStr = "";
                if (-1 != idx)
                {
                    guidStr = this.XmlFilename.Substring(idx + 1, 32);
                    if (-1 != idx1)
                    {
                        guidStr = this.XmlFilename.Substring(idx + 1, (idx1 - idx) - 1);
                    }
                    this.Guid = new Guid(guidStr);
                }

            }


            XmlDocument docXml = new XmlDocument();
            docXml.Load(this.XmlFilename);
            // When the Shortcut node is absent, only XmlFilename and Guid change.
            var shortcutNode = docXml.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
            if (shortcutNode != null)
            {
                XmlNode objNode = shortcutNode.SelectSingleNode("Criteria/Object");
                // Criteria/Object and its name attribute must exist, or this line throws.
                this.Name = objNode.Attributes["name"].Value;


                XmlNode dwgRelPath = shortcutNode.SelectSingleNode("DwgRelPath");
                if (dwgRelPath != null)
                {
                    this.DWGRelPath = dwgRelPath.Attributes["path"].Value;
                }

                XmlNode fileNode = shortcutNode.SelectSingleNode("Criteria/File");
                if (fileNode != null)
                {
                    this.Filename = fileNode.Attributes["name"].Value;
                    // Only the first ModelId attribute is read, and int.Parse throws on text that
                    // is not a number.
                    foreach (XmlAttribute fileAttr in fileNode.Attributes)
                    {
                        if (fileAttr.Name == "ModelId")
                        {
                            this.ModelId = int.Parse(fileAttr.Value);
                            break;
                        }
                    }
                }
                // The parent alignment attribute is optional, and the property keeps its old value
                // when the attribute is absent.
                XmlAttribute parentAlignmentNameAttr = objNode.Attributes["parentAlignmentShortcutName"];
                if (parentAlignmentNameAttr != null)
                {
                    this.ParentAlignmentShortcutName = parentAlignmentNameAttr.Value;
                }
            }
        }
        public void Save()
        {
            // Reloading from disk means every node and attribute not handled below keeps its value
            // in the saved file.
            XmlDocument docXml = new XmlDocument();
            docXml.Load(this.XmlFilename);
            var shortcutNode = docXml.SelectSingleNode("ProjectInfo/Shortcuts/Shortcut");
            if (shortcutNode != null)
            {
                // The Shortcut name attribute is written as Filename, then ':', then Name, for
                // example "a.dwg:Align1".
                shortcutNode.Attributes["name"].Value = this.Filename + ":" + this.Name;


                XmlNode dwgRelPath = shortcutNode.SelectSingleNode("DwgRelPath");
                if (dwgRelPath != null)
                {
                    dwgRelPath.Attributes["path"].Value = this.DWGRelPath;
                }

                XmlNode fileNode = shortcutNode.SelectSingleNode("Criteria/File");
                if (fileNode != null)
                {
                    fileNode.Attributes["name"].Value = this.Filename;
                    bool bModelIdAttrExist = false;
                    foreach (XmlAttribute fileAttr in fileNode.Attributes)
                    {
                        if (fileAttr.Name == "ModelId")
                        {
                            fileAttr.Value = this.ModelId.ToString();
                            bModelIdAttrExist = true;
                            break;
                        }
                    }
                    // A ModelId attribute is added only for a non-zero id, but an existing one is
                    // overwritten even with 0.
                    if (this.ModelId != 0 && !bModelIdAttrExist)
                    {
                        (fileNode as XmlElement).SetAttribute("ModelId", this.ModelId.ToString());
                    }
                }


                XmlNode objNode = shortcutNode.SelectSingleNode("Criteria/Object");
                // The parent alignment name only replaces an existing attribute and is never
                // created here.
                if ((objNode != null) && (!string.IsNullOrEmpty(this.ParentAlignmentShortcutName)))
                {
                    objNode.Attributes["parentAlignmentShortcutName"].Value = this.ParentAlignmentShortcutName;
                }
            }
            docXml.Save(this.XmlFilename);
        }

        public int ModelId { get; internal set; }

        public Guid Guid { get; private set; }

        /// <summary>
        /// Looks up the ODMA id by project ODMAID and model id, then by Filename if that fails.
        /// Only a non-empty result is cached, so a failed lookup is tried again on the next read.
        /// </summary>
        public String ReferenceODMAID
        {
            get
            {
                if (string.IsNullOrEmpty(this._referenceODMAID))
                {
                    var modelId = (ulong)this.ModelId;
                    this._referenceODMAID = WDManager.Dms.GetOdmaidByReferenceId(this.Project.ODMAID, modelId);
                }
                if (string.IsNullOrEmpty(this._referenceODMAID))
                {
                    this._referenceODMAID = WDManager.Dms.GetOdmaidByFilename(this.Filename);
                }
                return _referenceODMAID;
            }
            set
            {
                _referenceODMAID = value;
            }
        }

        public DataShortcutType Type { get; internal set; }

        public String Filename { get; set; }
        public String DWGRelPath { get; set; }
        public String Name { get; private set; }

        public String ParentAlignmentShortcutName { get; private set; }

        /// <summary>
        /// Splits at the last ':', so "C:\p\a.dwg:Align1" gives "C:\p\a.dwg" and the drive colon
        /// stays in the path. The setter ignores empty values and replaces each occurrence of the
        /// current path inside the full name.
        /// </summary>
        public String ParentAlignmentPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.ParentAlignmentShortcutName))
                {
                    return null;
                }
                var idx = this.ParentAlignmentShortcutName.LastIndexOf(':');
                if (-1 == idx)
                {
                    return null;
                }
                return this.ParentAlignmentShortcutName.Substring(0, idx);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                this.ParentAlignmentShortcutName = this.ParentAlignmentShortcutName.Replace(this.ParentAlignmentPath, value);
            }
        }

        /// <summary>
        /// A deleted document is recognised by the "dms_deleted." text in Filename, so Filename
        /// must not be null.
        /// </summary>
        public Boolean IsDeleted
        {
            get
            {
                return this.Filename.Contains("dms_deleted.");
            }
        }

        /// <summary>
        /// Builds a new object on each read. The ReferenceODMAID read may call the document system.
        /// The uint cast makes a negative ModelId wrap to a large RefElmID.
        /// </summary>
        public DataShortcutRefInfo RefInfo
        {
            get
            {
                return new DataShortcutRefInfo()
                {
                    MasterModelID = ModelId,
                    RefElmID = (uint)ModelId,
                    ReferenceODMAID = ReferenceODMAID

                };
            }
        }

        #region internal functions
        /// <summary>
        /// Returns false when the user cancels the dialog or the copy fails. On success, Filename
        /// points to the chosen local path, so a later Save writes that path.
        /// </summary>
        internal Boolean ExportRelatedDocument()
        {
            using (SaveFileDialog SFD = new SaveFileDialog())
            {
                SFD.FileName = this.Filename;
                if (SFD.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                if (WDManager.Dms.CopyOutDocument(this.ReferenceODMAID, SFD.FileName))
                {
                    this.Filename = SFD.FileName;
                    return true;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// _referenceODMAID is not copied, so the clone looks up its id again against the new
        /// project.
        /// </summary>
        public DataShortcut Clone(DataShortcutProject newDsp)
        {
            var ds = new DataShortcut(this.Type, newDsp);
            ds.DWGRelPath = this.DWGRelPath;
            ds.Filename = Filename;
            ds.Guid = this.Guid;
            ds.Name = this.Name;
            ds.ModelId = this.ModelId;
            ds.XmlFilename = this.XmlFilename;
            ds.ParentAlignmentShortcutName = this.ParentAlignmentShortcutName;

            // The new XML path is made by replacing the old project folder text with the new one,
            // for example "P1\Shortcuts\x.xml" becomes "P2\Shortcuts\x.xml".
            ds.XmlFilename = ds.XmlFilename.Replace(this.Project.Folder, newDsp.Folder);

            // The target folder must exist before File.Copy, and the copy overwrites any file
            // already at that path.
            Directory.CreateDirectory(Path.GetDirectoryName(ds.XmlFilename));
            File.Copy(this.XmlFilename, ds.XmlFilename, true);
            return ds;
        }
    }
}
