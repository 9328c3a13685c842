namespace CivilDataShortcut
{
	/// <summary>
	/// The kind of object a shortcut points at. Each name is also the folder under _Shortcuts
	/// that holds shortcuts of that kind.
	/// </summary>
	public enum DataShortcutType
	{
		Undefined,
		Alignments,
		PipeNetworks,
		PressurePipeNetworks,
		Profiles,
		Surfaces,
		ViewframeGroups
	}
}
