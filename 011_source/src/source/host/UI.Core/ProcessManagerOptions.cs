using System;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Options for configuring the native UI process.
	/// </summary>
	internal class ProcessManagerOptions
	{
		/// <summary>
		/// Gets or sets the connector version.
		/// </summary>
		public string ConnectorVersion { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the connector name.
		/// </summary>
		public string ConnectorName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the host application name.
		/// </summary>
		public string HostApplicationName { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the host application version.
		/// </summary>
		public string HostApplicationVersion { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the feedback Url.
		/// </summary>
		public string FeedbackUrl { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the socket connection string.
		/// </summary>
		public string ConnectionString { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the connector root path.
		/// </summary>
		public string ConnectorRootPath { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the application mode.
		/// </summary>
		public string ApplicationMode { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the data exchange environment.
		/// </summary>
		public string Environment { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the host window handle.
		/// </summary>
		public IntPtr HostWindowHandle { get; set; } = IntPtr.Zero;
		
		/// <summary>
		/// Gets or sets the feature & capabilities that the host application offers to the connector.
		/// </summary>
		public FeatureCapabilities FeatureCapabilities { get; set; } = new FeatureCapabilities();
	}
}
