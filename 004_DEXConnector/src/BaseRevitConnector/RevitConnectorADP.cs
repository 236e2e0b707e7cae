/*
 * Turns connector analytics calls into Revit usage records. Each call builds a Core record with a
 * Component facet, fills its attributes and passes it, with a fixed add-in id, to the sendAdpData
 * delegate given to the constructor. SendEvent copies an event's process type, status and
 * attributes under "Rvt.Attr." keys. ReportStartupFailure writes startup failures under "DXSDK."
 * keys, with connector and host context, truncated text, up to five unwrapped exceptions and a
 * filtered stack trace for the first one. Both methods log any exception and return false instead
 * of throwing.
 */
using Autodesk.ADPDesktopSDK.Facets;
using Autodesk.DataExchange.ADPAnalytics;
using RevitConnector;
using System;
using System.Collections.Generic;

namespace BaseRevitConnector
{
    class RevitConnectorADP : IAdpAnalytics
    {
        /// <summary>
        /// The only way records leave this class. It is called synchronously inside each try block,
        /// so an exception it throws makes the calling method return false.
        /// </summary>
        private readonly Action<Autodesk.Revit.DB.AddInId, Core> sendAdpData;
        /// <summary>
        /// Built once per instance from AddInGuid. Every record this instance sends carries this
        /// same id.
        /// </summary>
        private readonly Autodesk.Revit.DB.AddInId addInId = new Autodesk.Revit.DB.AddInId(AddInGuid);

        public RevitConnectorADP(Action<Autodesk.Revit.DB.AddInId, Core> sendAdpData)
        {
            this.sendAdpData = sendAdpData;
        }

        /// <summary>
        /// ComponentName and ComponentType both hold the process type text. An event attribute with
        /// key "Duration" is stored as "Rvt.Attr.Duration". A null EventAttributes makes the
        /// foreach throw, which the catch turns into false.
        /// </summary>
        public bool SendEvent(AdpEvent adpEvent)
        {
            try
            {
                var core = new Core() { Scope = Core.ScopeEnum.System, Type = Core.TypeEnum.Info };
                var component = core.Facet<Component>();
                component.ComponentName = adpEvent.ExchangeProcessType.ToString();
                component.ComponentType = adpEvent.ExchangeProcessType.ToString();
                component.SetComponentAttribute("Rvt.Attr.ProcessStatus", adpEvent.ExchangeProcessStatus.ToString());
                foreach (KeyValuePair<string, string> eventAttribute in adpEvent.EventAttributes)
                {
                    component.SetComponentAttribute("Rvt.Attr." + eventAttribute.Key, eventAttribute.Value);
                }
                sendAdpData(addInId, core);
                return true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
                return false;
            }
        }

        public bool ReportStartupFailure(
            ConnectorContext? connectorContext,
            StartupFailureType failureType,
            Exception? exception,
            string? failureMessage,
            string? additionalContext)
        {
            try
            {
                // A null context is replaced by a default instance, so the lookups below never
                // dereference null. Any context field that is null or empty is left out.
                ConnectorContext context = connectorContext ?? new ConnectorContext();

                var core = new Core() { Scope = Core.ScopeEnum.System, Type = Core.TypeEnum.Info };
                var component = core.Facet<Component>();

                component.ComponentName = ExchangeProcessType.StartupFailure.ToString();
                component.ComponentType = ExchangeProcessType.StartupFailure.ToString();
                // The status is Error on every call, whether or not an exception was given.
                component.SetComponentAttribute("DXSDK.ProcessStatus", ExchangeProcessStatus.Error.ToString());
                component.SetComponentAttribute("DXSDK.StartupFailureType", failureType.ToString());

                // Attach context only if non-empty
                SetAttributeIfNotEmpty(component, "DXSDK.ConnectorName", context.ConnectorName);
                SetAttributeIfNotEmpty(component, "DXSDK.ConnectorVersion", context.ConnectorVersion);
                SetAttributeIfNotEmpty(component, "DXSDK.HostingProductName", context.HostAppName);
                SetAttributeIfNotEmpty(component, "DXSDK.HostingProductVersion", context.HostAppVersion);
                SetAttributeIfNotEmpty(component, "DXSDK.HostingProductID", context.HostAppId);
                SetAttributeIfNotEmpty(component, "DXSDK.SDKVersion", context.SdkVersion);
                SetAttributeIfNotEmpty(component, "DXSDK.DotNetVersion", context.DotNetVersion);
                // AdditionalContext is capped at 500 characters plus "...", so the stored value is
                // at most 503 characters.
                SetAttributeIfNotEmpty(component, "DXSDK.AdditionalContext", Truncate(additionalContext, 500));

                // Attach exception details as indexed attributes
                if (exception != null)
                {
                    // When an exception is given, failureMessage is ignored. Errors.Count is the
                    // size of the flattened list, so it is never more than 5.
                    List<Exception> exceptions = FlattenExceptions(exception, 5);
                    component.SetComponentAttribute("DXSDK.Errors.Count", exceptions.Count.ToString());

                    for (int i = 0; i < exceptions.Count; i++)
                    {
                        Exception ex = exceptions[i];
                        // The index makes keys such as "DXSDK.Errors.0.Type" and
                        // "DXSDK.Errors.1.Message".
                        string prefix = $"DXSDK.Errors.{i}";

                        component.SetComponentAttribute($"{prefix}.Type", ex.GetType().Name);
                        component.SetComponentAttribute($"{prefix}.Message", Truncate(ex.Message, 500));

                        // Module and Method are added only when TargetSite is present. Module is
                        // also skipped when the declaring type or its assembly name is missing.
                        if (ex.TargetSite != null)
                        {
                            string? module = ex.TargetSite.DeclaringType?.Assembly.GetName().Name;
                            if (!string.IsNullOrEmpty(module))
                            {
                                component.SetComponentAttribute($"{prefix}.Module", module);
                            }
                            component.SetComponentAttribute($"{prefix}.Method", ex.TargetSite.Name);
                        }

                        // Stack trace: first exception only, application frames only, capped at 5 lines
                        if (i == 0 && !string.IsNullOrEmpty(ex.StackTrace))
                        {
                            // For a plain exception, entry 0 is the outermost exception. For an
                            // AggregateException, it is the first flattened inner exception.
                            string filteredStackTrace = FilterApplicationFrames(ex.StackTrace, maxFrames: 5);
                            if (!string.IsNullOrEmpty(filteredStackTrace))
                            {
                                component.SetComponentAttribute($"{prefix}.StackTrace", filteredStackTrace);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(failureMessage))
                {
                    // No exception but message was provided — record as single error entry
                    component.SetComponentAttribute("DXSDK.Errors.Count", "1");
                    component.SetComponentAttribute("DXSDK.Errors.0.Type", "StartupFailure");
                    component.SetComponentAttribute("DXSDK.Errors.0.Message", Truncate(failureMessage, 500));
                }

                // With neither an exception nor a message, the record still goes out with the
                // status, failure type and any non-empty context.
                sendAdpData(addInId, core);
                return true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Keys with null or empty values are left out of the record, not stored as blanks.
        /// </summary>
        private static void SetAttributeIfNotEmpty(Component component, string key, string? value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                component.SetComponentAttribute(key, value);
            }
        }

        /// <summary>
        /// Truncates a string to the specified maximum length. Returns the original value if null or within limits.
        /// </summary>
        private static string? Truncate(string? value, int maxLength)
        {
            // Null and empty strings are returned as they are, so callers can pass null freely.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length <= maxLength)
            {
                return value;
            }

            // A 600-character message with maxLength 500 becomes its first 500 characters plus
            // "...", 503 characters in all.
            return value.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// Flattens an exception chain (AggregateException + InnerException) into a list, up to maxDepth.
        /// </summary>
        private static List<Exception> FlattenExceptions(Exception exception, int maxDepth)
        {
            var result = new List<Exception>();

            // Flatten unwraps nested AggregateExceptions. The aggregate itself is not added, and
            // the InnerException chains of its children are not followed.
            if (exception is AggregateException aggregateException)
            {
                foreach (Exception innerEx in aggregateException.Flatten().InnerExceptions)
                {
                    result.Add(innerEx);
                    if (result.Count >= maxDepth)
                    {
                        break;
                    }
                }
            }
            else
            {
                // If A wraps B and B wraps C, the list is [A, B, C]. A chain seven deep stops
                // after five entries.
                var current = exception;
                while (current != null && result.Count < maxDepth)
                {
                    result.Add(current);
                    current = current.InnerException;
                }
            }

            return result;
        }

        /// <summary>
        /// Filters a stack trace to include only frames from application code,
        /// excluding .NET framework and NuGet package frames.
        /// </summary>
        private static string FilterApplicationFrames(string stackTrace, int maxFrames)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return string.Empty;
            }

            // Splits on CRLF or LF and drops empty lines, so blank lines never count toward
            // maxFrames.
            string[] lines = stackTrace.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var applicationFrames = new List<string>();

            foreach (string line in lines)
            {
                // The line is trimmed so the "at ..." prefixes match despite leading spaces. For
                // example, "   at System.Linq.Enumerable..." trims to "at System.Linq..." and is
                // skipped as a framework frame. Matching ignores case.
                string trimmed = line.Trim();
                bool isFrameworkFrame = false;

                foreach (string prefix in FrameworkPrefixes)
                {
                    if (trimmed.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        isFrameworkFrame = true;
                        break;
                    }
                }

                if (!isFrameworkFrame)
                {
                    // The original, untrimmed line is kept, so its indentation is preserved in the
                    // output.
                    applicationFrames.Add(line);
                    if (applicationFrames.Count >= maxFrames)
                    {
                        break;
                    }
                }
            }

            if (applicationFrames.Count == 0)
            {
                // No application frames found — return first maxFrames lines as fallback
                int count = Math.Min(maxFrames, lines.Length);
                // When every line matched a framework prefix, the first maxFrames lines are
                // returned anyway. Lines are rejoined with Environment.NewLine whatever the
                // original separator was.
                return string.Join(Environment.NewLine, lines, 0, count);
            }

            return string.Join(Environment.NewLine, applicationFrames);
        }

        /// <summary>
        /// Fixed id used to build addInId for every record.
        /// </summary>
        private static readonly Guid AddInGuid = new Guid("239BD853-36E4-461f-9171-C5ACEDA4E721");

        /// <summary>
        /// Known .NET framework and NuGet package namespace prefixes to exclude from stack traces.
        /// </summary>
        private static readonly string[] FrameworkPrefixes = new[]
        {
            "System.",
            "Microsoft.",
            "MS.",
            "Newtonsoft.",
            "Serilog.",
            "AngleSharp.",
            "at System.",
            "at Microsoft.",
            "at MS.",
            "at Newtonsoft.",
            "at Serilog.",
            "at AngleSharp."
        };
    }
}
