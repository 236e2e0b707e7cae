// Stand-in for the AventStack.ExtentReports library, which the 004 connector's test harness uses for its run report:
// tests with their Info/Fail log lines and the system info, written as one plain HTML page by each attached Spark
// reporter on Flush. Only the members 004 calls are here.
using System.Net;
using System.Text;
using AventStack.ExtentReports.Reporter;

namespace AventStack.ExtentReports
{
    public enum Status { Info, Fail }

    /// <summary>A test of the report and what was logged for it.</summary>
    public class ExtentTest
    {
        internal ExtentTest(string name, string description)
        {
            Name = name;
            Description = description;
        }

        internal string Name { get; }

        internal string Description { get; }

        internal List<(DateTime time, Status status, string details)> Logs { get; } = new();

        public ExtentTest Info(string details) => Log(Status.Info, details);

        public ExtentTest Fail(string details) => Log(Status.Fail, details);

        private ExtentTest Log(Status status, string details)
        {
            lock (Logs)
            {
                Logs.Add((DateTime.Now, status, details));
            }
            return this;
        }

        internal Status Outcome
        {
            get
            {
                lock (Logs)
                {
                    return Logs.Any(l => l.status == Status.Fail) ? Status.Fail : Status.Info;
                }
            }
        }
    }

    /// <summary>The report: its tests and system info, handed to the attached reporters on Flush.</summary>
    public class ExtentReports
    {
        private readonly List<ExtentSparkReporter> reporters = new();
        private readonly List<ExtentTest> tests = new();
        private readonly List<KeyValuePair<string, string>> systemInfo = new();

        public void AttachReporter(ExtentSparkReporter reporter) => reporters.Add(reporter);

        public void AddSystemInfo(string name, string value) => systemInfo.Add(new(name, value));

        public ExtentTest CreateTest(string name, string description)
        {
            var test = new ExtentTest(name, description);
            lock (tests)
            {
                tests.Add(test);
            }
            return test;
        }

        public void Flush()
        {
            List<ExtentTest> all;
            lock (tests)
            {
                all = tests.ToList();
            }
            foreach (var reporter in reporters)
            {
                reporter.Write(systemInfo, all);
            }
        }
    }
}

namespace AventStack.ExtentReports.Reporter
{
    /// <summary>Writes the report as an HTML page to its file.</summary>
    public class ExtentSparkReporter
    {
        private readonly string path;

        public ExtentSparkReporter(string path)
        {
            this.path = path;
        }

        internal void Write(IEnumerable<KeyValuePair<string, string>> systemInfo, IEnumerable<ExtentTest> tests)
        {
            static string H(string text) => WebUtility.HtmlEncode(text ?? string.Empty);
            var html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Test report</title></head><body>\n");
            html.Append("<h1>Test report</h1>\n<table>\n");
            foreach (var info in systemInfo)
            {
                html.Append($"<tr><th>{H(info.Key)}</th><td>{H(info.Value)}</td></tr>\n");
            }
            html.Append("</table>\n");
            foreach (var test in tests)
            {
                html.Append($"<h2 class=\"{test.Outcome.ToString().ToLowerInvariant()}\">{H(test.Name)} ({test.Outcome})</h2>\n<p>{H(test.Description)}</p>\n<ul>\n");
                lock (test.Logs)
                {
                    foreach (var (time, status, details) in test.Logs)
                    {
                        html.Append($"<li>{time:HH:mm:ss} {status}: {H(details)}</li>\n");
                    }
                }
                html.Append("</ul>\n");
            }
            html.Append("</body></html>\n");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, html.ToString());
        }
    }
}
