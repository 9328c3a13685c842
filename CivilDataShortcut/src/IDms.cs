using System;
using System.Collections.Generic;

namespace CivilDataShortcut
{
	/// <summary>
	/// The connection to the document-management system. Documents are identified by their
	/// ODMA ids and copied out to files under WorkingFolder; a location is a folder in the DMS.
	/// </summary>
	public interface IDms
	{
		/// <summary>The local folder the DMS copies documents out to.</summary>
		string WorkingFolder { get; }
		/// <summary>The id of the document whose working copy is fileName, or "".</summary>
		string GetOdmaidByFilename(string fileName);
		/// <summary>The id of the document registered as model modelId of the project, or "".</summary>
		string GetOdmaidByReferenceId(string projectOdmaid, ulong modelId);
		/// <summary>Imports the file into a location chosen by the DMS; returns the new id, or "".</summary>
		string ImportDocument(string fileName, bool keepLocked);
		/// <summary>Imports the file into location; returns the new id, or "".</summary>
		string ImportDocument(string location, string fileName, bool silent, bool keepLocked, bool isReference);
		/// <summary>Copies the current version out to its working copy; returns its path, or "" when the document is gone.</summary>
		string CopyOutDocument(string odmaid);
		/// <summary>Copies the current version to targetPath.</summary>
		bool CopyOutDocument(string odmaid, string targetPath);
		/// <summary>The path of the document's working copy, or "".</summary>
		string GetFilePathByOdmaid(string odmaid);
		/// <summary>The location of a working-copy file or folder; baseName is the file's name without extension.</summary>
		string GetDmsLocationByFolderPath(string path, out string baseName);
		void RegisterSatellite(string masterOdmaid, string satelliteOdmaid);
		void RegisterReference(string projectOdmaid, IList<DataShortcutRefInfo> references);
		void RegisterProjectAssotiation(string projectOdmaid, string documentOdmaid);
		void UnlockDocumentSilent(string odmaid);
	}
}
