using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.UI.Core.Interfaces;
using System;
using System.Diagnostics;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// The UI process. What it writes to its standard output, when that is redirected, goes to the logger line by line.
	/// </summary>
	internal class UIProcess : IProcess
	{
		private readonly Process process = new Process();
		private readonly ILogger logger;
		private bool started;

		internal UIProcess(ILogger logger)
		{
			this.logger = logger;
			process.OutputDataReceived += (sender, args) =>
			{
				if (args.Data != null)
				{
					logger?.Information(args.Data, "adskdxui");
				}
			};
		}

		public int Id => started ? process.Id : 0;

		public ProcessStartInfo StartInfo
		{
			get => process.StartInfo;
			set => process.StartInfo = value;
		}

		public event EventHandler Exited
		{
			add => process.Exited += value;
			remove => process.Exited -= value;
		}

		public void EnableRaisingEvents(bool enable)
		{
			process.EnableRaisingEvents = enable;
		}

		public bool Start()
		{
			started = process.Start();
			if (started && process.StartInfo.RedirectStandardOutput)
			{
				process.BeginOutputReadLine();
			}

			return started;
		}
	}
}
