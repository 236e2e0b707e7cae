namespace Autodesk.DataExchange.UI.Core.Enums
{
	/// <summary>
	/// How important a notification shown by the UI is.
	/// </summary>
	public enum Severity
	{
		Info,
		Success,
		Warning,
		Error
	}

	/// <summary>
	/// The state the UI window is asked to take.
	/// </summary>
	public enum WindowState
	{
		Normal,
		Minimized,
		Hidden,
		FromMinimised,
		Close
	}

	public enum MessageState
	{
		Received,
		Processed
	}

	/// <summary>
	/// The exchange operation the UI reports as finished.
	/// </summary>
	public enum ExchangeOperationType
	{
		Create,
		Load,
		Update,
		Delete,
		LoadLatest
	}
}
