using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Manages the lifecycle of the native UI process that hosts the connector UI.
	/// Handles configuration preparation and process startup.
	/// </summary>
	internal class ProcessManager : IProcessManager
	{
		private IProcess process;
		private string configFilePath;
		private readonly ILogger logger;

		/// <summary>
		/// Zero means no known UI window; the Exited handler resets it to zero.
		/// </summary>
		private nint uiWindowHandle = IntPtr.Zero;

		public ProcessManager(IProcess uiProcess = null, ILogger logger = null)
		{
			process = uiProcess;
			this.logger = logger;
		}

		public string ConfigFilePath { get { return configFilePath; } }

		public int ProcessId
		{
			get
			{
				if (process != null)
				{
					return process.Id;
				}

				// Zero stands for "no process held".
				return 0;
			}
		}

		public IntPtr UiWindowHandle
		{
			get
			{
				return uiWindowHandle;
			}
			set
			{
				uiWindowHandle = value;
			}
		}

		/// <summary>
		/// Initializes the configuration for the native UI process.
		/// </summary>
		/// <param name="options">The options used to configure the UI process.</param>
		/// <returns> A task representing the asynchronous operation.</returns>
		public async Task InitializeAsync(ProcessManagerOptions options)
		{
			// Runs once per instance; later calls keep the first file even if the options differ.
			if (configFilePath == null)
			{
				configFilePath = await GenerateConfigFile(options);
			}
		}

		/// <summary>
		/// Launches the native UI process if not already running.
		/// </summary>
		/// <returns>A task representing the asynchronous operation.</returns>
		public Task LaunchAsync()
		{
			// An Id above zero counts as still running; the Exited handler clears the field.
			if (process != null && process.Id > 0)
			{
				return Task.CompletedTask; // already running
			}

			var uiPath = GetUiExecutablePath("adskdxui.exe");
			// Without an executable path or a config file, nothing is launched and the task still
			// completes without error.
			if (uiPath == null || configFilePath == null)
			{
				return Task.CompletedTask;
			}

			var startInfo = new System.Diagnostics.ProcessStartInfo
			{
				FileName = uiPath,
				Arguments = $"--config \"{configFilePath}\"",
				UseShellExecute = false,
				RedirectStandardOutput = true
			};

			// An injected process is reused; a new UIProcess is created only when none is held.
			process = process ?? new UIProcess(logger);
			process.EnableRaisingEvents(true);
			// Clearing both fields on exit lets the next LaunchAsync start a fresh process.
			process.Exited += (sender, args) =>
			{
				process = null;
				uiWindowHandle = IntPtr.Zero;
			};

			process.StartInfo = startInfo;
			var processLaunched = process.Start() && process.Id > 0;

			return Task.CompletedTask;
		}

		private string GetUiExecutablePath(string executableFileName)
		{
			try
			{
				var coreAssemblyPath = Assembly.GetExecutingAssembly().Location;
				// The executable is looked for beside this assembly, e.g. C:\app\Core.dll gives
				// C:\app\adskdxui.exe.
				var coreDirectory = Path.GetDirectoryName(Path.GetFullPath(coreAssemblyPath));
				return Path.Combine(coreDirectory, executableFileName);
			}
			catch (Exception ex)
			{
				logger?.Warning($"Error resolving UI executable path: {ex}");
				return null;
			}
		}

		/// <summary>
		/// Asynchronously generates a configuration file in the temporary directory for the UI process.
		/// </summary>
		/// <param name="options">Options for generating the configuration file.</param>
		/// <returns>Returns the generated configuration file.</returns>
		private async Task<string> GenerateConfigFile(ProcessManagerOptions options)
		{
			// Yields names such as dxuiconf-abcd1234.xyz.json in the temp folder.
			var tempFileName = $"dxuiconf-{Path.GetRandomFileName()}.json";
			var tempConfigPath = Path.Combine(Path.GetTempPath(), tempFileName);
			var jsonSettings = new JsonSerializerSettings
			{
				Formatting = Formatting.Indented,
				NullValueHandling = NullValueHandling.Ignore,
				ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
			};

			var jsonContent = JsonConvert.SerializeObject(options, Newtonsoft.Json.Formatting.Indented, jsonSettings);

			// CreateNew throws if the file already exists instead of overwriting it.
			using (var fs = new FileStream(tempConfigPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
			{
				using (StreamWriter writer = new StreamWriter(fs))
				{
					await writer.WriteAsync(jsonContent);
				}
			}

			return tempConfigPath;
		}
	}
}
