namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// The features the host application offers to the UI (written to the UI's configuration file).
	/// </summary>
	public class FeatureCapabilities
	{
		/// <summary>
		/// Gets or sets a value indicating whether a running exchange operation can be cancelled.
		/// </summary>
		public bool EnableTaskCancellation { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the elements of an exchange can be hidden and shown again.
		/// </summary>
		public bool EnableHideUnhideExchange { get; set; }
	}

	/// <summary>
	/// A released version of a connector.
	/// </summary>
	public class ConnectorVersionInfo
	{
		public string Name { get; set; }

		public string Version { get; set; }

		public string DownloadUrl { get; set; }

		public string CustomNotificationMessage { get; set; }
	}
}
