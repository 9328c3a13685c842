/*
 * Holds the plug-in's fixed texts: two questions formatted with a DMS location or a folder, a
 * dialog caption, and a filter for drawing file dialogs.
 */
namespace CivilDataShortcut
{
	internal static class LocalizedStrings
	{
		/// <summary>{0} is a DMS location.</summary>
		internal const string QuestionAboutSavePath = "Import the remaining drawings of this project into {0} as well?";
		/// <summary>{0} is a folder.</summary>
		internal const string QuestionAboutSearchPath = "Look for the remaining drawings of this project in {0} as well?";
		internal const string PWCaption = "Document management";
		internal const string DWGFilter = "Drawings (*.dwg)|*.dwg|All files (*.*)|*.*";
	}
}
