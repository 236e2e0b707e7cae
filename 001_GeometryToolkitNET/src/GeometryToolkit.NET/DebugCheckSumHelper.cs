using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

/// <summary>
/// Static class to support debugging a model using Geometry Toolkit compare checksums feature.
/// </summary>
public static class DebugCheckSumHelper
{
  /// <summary>
  /// Utility function used to debug models.
  /// Compares the saved identifiers of modified model to a model in its original stage.
  /// </summary>
  /// <param name="stringCurrent">
  /// The string passed here represents the modified base entities for the value of "ASMCheckSum_ID".
  /// This can be obtained in the composite header attached to a SAB file.
  /// </param>
  /// <param name="stringBase">
  /// The string passed here represents the original base entities for the value of "ASMCheckSum_ID".
  /// This can be obtained in the composite header attached to a SAB file.
  /// </param>
  /// <param name="diffStr">
  /// Error data from the debug function.
  /// </param>
  /// <returns>
  /// The result of DebugCheckSum. true if there are differences detected; false if no differences are found.
  /// </returns>
  public static bool DebugCheckSum(string stringCurrent, string stringBase, out string diffStr)
  {
    // Every false return leaves diffStr empty.
    diffStr = string.Empty;

    // The GUID makes the source name unique per call. The same name is the key looked up in the
    // reply below.
    Source inputStreamSource = new Source { Name = $"ASMCheckSum_{Guid.NewGuid().ToString()}" };
    List<Source> sourcesForDebug = [inputStreamSource];
    DebugCheckSumInputOptions inOptionsDebug =
      new DebugCheckSumInputOptions
      {
        Sources = sourcesForDebug,
        CheckSumBase = stringBase,
        CheckSumCurrent = stringCurrent

      };

    DebugCheckSumOutputOptions cOptionsDebug = new DebugCheckSumOutputOptions();

    try
    {
      string? inOutPipeStrDebug = null;

      if (!RunGeometryToolkit(inOptionsDebug, cOptionsDebug, ref inOutPipeStrDebug))
        throw new ToolkitException("Error in RunGeometryToolkit");

      // Run(true) throws on a blank pipe reply, so the string parsed here is non-empty.
      JObject jsonReceiveDebug = JObject.Parse(inOutPipeStrDebug!);

      // A difference is reported only when the reply has an entry under this source name with a
      // string "checksumDifference". Any other shape counts as no difference.
      if (jsonReceiveDebug.HasValues && jsonReceiveDebug.ContainsKey(inputStreamSource.Name))
      {
        JToken? entset = jsonReceiveDebug[inputStreamSource.Name];
        if (entset != null && entset.HasValues)
        {
          JToken? diffProperty = entset["checksumDifference"];
          if (diffProperty != null && diffProperty.Type == JTokenType.String)
          {
            diffStr = diffProperty.Value<string>()!;
            return true;
          }
        }
      }
    }
    catch (Exception e)
    {
      // Every failure here is rewrapped with the original as the inner exception, including parse
      // errors and the ToolkitException above.
      throw new ToolkitException($"Error in DebugCheckSum: {e.Message}", e);
    }

    return false;
  }

  /// <summary>
  /// Runs Toolkit application
  /// </summary>
  /// <param name="pOptions">Options provided to Toolkit to operate on.</param>
  /// <param name="cOptions">Options provided to Toolkit to control output.</param>
  /// <returns>The result of run.</returns>
  private static
  bool RunGeometryToolkit(InputOptions pOptions,
                          OutputOptions cOptions,
                          ref string? inOutPipeString)
  {
    Logger logger = new Logger();
    using ToolkitLogger toolkitLogger = new ToolkitLogger(logger);

    bool bSucceeded = false;
    try
    {
      // WaitForAttachedDebugger is false, so the child process does not pause for a debugger.
      Toolkit worker = new Toolkit { InOptions = pOptions,
                                     OutOptions = cOptions,
                                     WaitForAttachedDebugger = false };
      // If toolkit is logging, give the worker a log file location
      if (toolkitLogger.IsLogging)
        worker.LogFile = toolkitLogger.LogFile;

      logger.Log(Logger.Level.INFO,
                  $"Running GeometryToolkit:{worker.DllVersion}", null);
      // Pipe mode returns the child's reply directly, and DebugCheckSum parses that reply as JSON.
      inOutPipeString = worker.Run(true);
      if (!string.IsNullOrWhiteSpace(inOutPipeString))
      {
        logger.Log(Logger.Level.INFO, inOutPipeString, null);
      }
      bSucceeded = true;
    }
    catch (Exception e)
    {
      logger.Log(Logger.Level.ERROR,
                  string.Format("Failed to write/read data to/from client process: {0} {1}",
                                e.Message, e.StackTrace), null);
      // Only the message text is carried into the new exception. The stack trace goes to the log
      // above.
      throw new ToolkitException($"Cannot run Toolkit." + e.Message);
    }

    return bSucceeded;
  }
}
