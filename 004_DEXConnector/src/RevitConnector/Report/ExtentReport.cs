/*
 * Builds one HTML test report with the ExtentReports library and keeps it in static state that all
 * test code shares. ReportInitialize must run first, because it creates the report object that
 * CreateTest and FlushReports use. CreateTest starts a new test entry and publishes it through the
 * static Test field. FlushReports writes the collected results to disk.
 */
using AventStack.ExtentReports;
using AventStack.ExtentReports.Reporter;
using RevitConnector;
using RevitConnector.Helpers;
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Channels;

namespace Report
{
    public class ExtentReport
    {
        private static ExtentReports extent;
        public static ExtentTest Test;

        private ExtentReport() { }
        public static void ReportInitialize(string? buildNum)
        {
            try
            {
                extent = new ExtentReports();
                string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The leading backslash is trimmed because Path.Combine would otherwise treat the
                // second part as rooted and drop the ApplicationData folder. The separators are
                // then changed to the platform's own separator.
                string subDirectory = @"\TestResults\RevitConnector_TestHarnes_TestReport.html".TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar);
                var spark = new ExtentSparkReporter(Path.Combine(appDataFolder, subDirectory));
                extent.AttachReporter(spark);
                extent.AddSystemInfo("Environment", Utilities.Env);
                extent.AddSystemInfo("Build Number", buildNum);
            }
            catch(System.Exception ex)
            {
                // A failure is logged and not rethrown, so the caller carries on whether or not
                // the report was set up.
                PluginEntry.Logger?.Error(ex);
            }
        }

        public static void CreateTest(string testName)
        {
            // This throws if ReportInitialize has not created the report yet. Each call replaces
            // Test, so later logging goes to the newest test.
            Test = extent.CreateTest(testName,"");
        }
        public static void FlushReports()
        {
            try
            {
                // If the report was never initialized, flushing does nothing and logs nothing.
                if(extent==null)
                {
                    return;
                }    
                extent.Flush();
                PluginEntry.Logger.Information($"extent.Flush", nameof(FlushReports));
            }
            catch(System.Exception ex)
            {
                PluginEntry.Logger.Error($"{ex.Message}", nameof(FlushReports));
            }
        }
    }
}
