/*
 * Collects conversion timings in seconds. One stopwatch measures the whole convert-sources span,
 * and concurrent bags gather the per-call design translator and ATF durations, so those calls need
 * no lock. The lock guards only the stopwatch, the stored span and Reset. The derived properties
 * combine the span, totals and averages, and GetTimingData packages a selection of them by name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class TimeTracker
    {
        private readonly object _lock = new object();
        private System.Diagnostics.Stopwatch _convertSourcesStopwatch;
        private System.Collections.Concurrent.ConcurrentBag<double> _designTranslatorTimes = new System.Collections.Concurrent.ConcurrentBag<double>();
        private System.Collections.Concurrent.ConcurrentBag<double> _atfTimes = new System.Collections.Concurrent.ConcurrentBag<double>();
        private double _convertSourcesTime;

        public double ConvertSourcesTime => _convertSourcesTime;

        public double TotalDesignTranslatorTime => _designTranslatorTimes.Sum();

        public double TotalATFTime => _atfTimes.Sum();

        /// <summary>
        /// Empty bags give 0 instead of letting Average throw on an empty sequence.
        /// </summary>
        public double AverageDesignTranslatorTime => _designTranslatorTimes.Any() ? _designTranslatorTimes.Average() : 0.0;

        public double AverageATFTime => _atfTimes.Any() ? _atfTimes.Average() : 0.0;

        /// <summary>
        /// Subtracts the average design translator call time, not the total. For example, a 10 s
        /// span with calls of 2 s and 4 s gives 10 - 3 = 7.
        /// </summary>
        public double GUSDKTime => ConvertSourcesTime - AverageDesignTranslatorTime;

        public double DesignTranslatorNonATFTime => AverageDesignTranslatorTime - AverageATFTime;

        /// <summary>
        /// Guarded against dividing by zero. With an average design translator time of 3 and an
        /// average ATF time of 1, non-ATF time is 2, which gives 66.7 percent here and 33.3 percent
        /// for the ATF share.
        /// </summary>
        public double PercentDesignTranslatorNonATF => AverageDesignTranslatorTime > 0 ? (DesignTranslatorNonATFTime / AverageDesignTranslatorTime) * 100.0 : 0.0;

        public double PercentDesignTranslatorATF => AverageDesignTranslatorTime > 0 ? (AverageATFTime / AverageDesignTranslatorTime) * 100.0 : 0.0;

        public int DesignTranslatorCallCount => _designTranslatorTimes.Count;

        public int ATFCallCount => _atfTimes.Count;

        /// <summary>
        /// The entries mix measures: "DesignTranslator" and "Total ATF" are sums, while "Total
        /// non-ATF" is built from averages through GUSDKTime and DesignTranslatorNonATFTime.
        /// </summary>
        public Dictionary<string, double> GetTimingData()
        {
            return new Dictionary<string, double>
            {
                ["ConvertSources"] = ConvertSourcesTime,
                ["DesignTranslator"] = TotalDesignTranslatorTime,
                ["Percent DT non-ATF"] = PercentDesignTranslatorNonATF,
                ["Percent DT ATF"] = PercentDesignTranslatorATF,
                ["Total non-ATF"] = GUSDKTime + DesignTranslatorNonATFTime, 
                ["Total ATF"] = TotalATFTime,
            };
        }

        internal void StartConvertSources()
        {
            lock (_lock)
            {
                _convertSourcesStopwatch = System.Diagnostics.Stopwatch.StartNew();
            }
        }

        /// <summary>
        /// A stop with no preceding start changes nothing. Clearing the stopwatch makes a repeated
        /// stop keep the first measured value.
        /// </summary>
        internal void StopConvertSources()
        {
            lock (_lock)
            {
                if (_convertSourcesStopwatch != null)
                {
                    _convertSourcesStopwatch.Stop();
                    _convertSourcesTime = _convertSourcesStopwatch.Elapsed.TotalSeconds;
                    _convertSourcesStopwatch = null;
                }
            }
        }

        internal void AddDesignTranslatorTime(double timeInSeconds)
        {
            _designTranslatorTimes.Add(timeInSeconds);
        }

        internal void AddATFTime(double timeInSeconds)
        {
            _atfTimes.Add(timeInSeconds);
        }

        /// <summary>
        /// Clears the stored span and both bags under the lock.
        /// </summary>
        internal void Reset()
        {
            lock (_lock)
            {
                _convertSourcesTime = 0;
                _convertSourcesStopwatch = null;
                _designTranslatorTimes.Clear();
                _atfTimes.Clear();
            }
        }
    }
}
