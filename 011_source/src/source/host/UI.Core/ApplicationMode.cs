namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// What the UI offers: the bridge starts in the mode its exchange model allows (read, write or both); the
	/// connector then tells the UI which kind of document is open.
	/// </summary>
	public enum ApplicationMode
	{
		ReadWrite,
		ReadOnly,
		WriteOnly,
		Project,
		Family,
		Other
	}
}
