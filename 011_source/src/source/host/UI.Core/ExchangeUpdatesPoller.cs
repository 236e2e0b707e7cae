/*
 * StartPolling sets up a single timer whose callback starts PollAsync without awaiting it.
 * PollAsync filters the cached exchanges, asks the reader for their latest updates, and raises
 * ExchangesModified with parallel lists of ids and titles. The polling flag keeps ticks from
 * overlapping.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.UI.Core.EventArgs;
using Autodesk.DataExchange.UI.Core.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Asks, every few minutes, whether the exchanges the connector holds (its cached exchanges) have a newer
	/// version, and reports those that newly have one. It looks only at the exchanges of hub regions where the
	/// feature flag <see cref="FeatureFlag"/> is on.
	/// </summary>
	internal class ExchangeUpdatesPoller : IExchangeUpdatesPoller
	{
		internal const string FeatureFlag = "enable-exchange-updates-background-refresh";

		private readonly IExchange exchange;
		private readonly ILogger logger;
		private readonly IFeatureFlagController featureFlagController;
		private Timer timer;
		private int polling;

		internal ExchangeUpdatesPoller(IExchange exchange, ILogger logger, IFeatureFlagController featureFlagController)
		{
			this.exchange = exchange ?? throw new ArgumentNullException(nameof(exchange));
			this.logger = logger;
			this.featureFlagController = featureFlagController;
		}

		public event EventHandler<ExchangesModifiedEventArgs> ExchangesModified;

		public void StartPolling(double frequency)
		{
			// A zero or negative frequency never starts polling. A second call keeps the first
			// timer and its period.
			if (frequency <= 0 || timer != null)
			{
				return;
			}

			var period = TimeSpan.FromMinutes(frequency);
			// The first poll comes one period after the start, not at once; for example, a
			// frequency of 5 polls at 5, 10 and 15 minutes.
			timer = new Timer(_ => _ = PollAsync(), null, period, period);
		}

		internal async Task PollAsync()
		{
			// The atomic swap returns 1 while a poll is still running, so that tick is skipped
			// rather than queued.
			if (exchange is not IExchangeReader reader || Interlocked.Exchange(ref polling, 1) == 1)
			{
				return;
			}

			try
			{
				// Exchanges already marked IsUpdateAvailable are left out. With no flag
				// controller, every comparison is false and nothing is polled.
				var candidates = (exchange.GetCachedExchanges() ?? new())
					.Where(e => !e.IsUpdateAvailable && featureFlagController?.GetFlagStatus(FeatureFlag, e.HubRegion) == true)
					.ToList();
				if (candidates.Count == 0)
				{
					return;
				}

				var updated = await reader.GetLatestUpdatesForExchangesAsync(candidates);
				if (updated != null && updated.Count > 0)
				{
					ExchangesModified?.Invoke(this, new ExchangesModifiedEventArgs(
						updated.Select(e => e.ExchangeID).ToList(), updated.Select(e => e.ExchangeTitle).ToList()));
				}
			}
			catch (Exception ex)
			{
				logger?.Warning($"Polling for exchange updates failed: {ex.Message}", nameof(ExchangeUpdatesPoller));
			}
			finally
			{
				Interlocked.Exchange(ref polling, 0);
			}
		}
	}
}
