using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class Toolkit
{
  public Toolkit()
  {
  }

  public Toolkit(InputOptions inputOptions, OutputOptions outputOptions)
  {
    this.InOptions = inputOptions;
    this.OutOptions = outputOptions;
  }

  public string DllVersion
  {
    get
    {
      // This reports the version of this assembly, not of the executable it launches.
      return Assembly.GetExecutingAssembly().GetName().Version!.ToString();
    }
  }

  /// <summary>
  /// EnableADP is sent only inside host-product-info, so it has no effect unless ProductName is
  /// set.
  /// </summary>
  public bool EnableADP { get; set; } = true;

  // This method is used to run Toolkit application.
  public string Run(bool usePipe = false)
  {
    // Validate the properties used in running the Toolkit.
    Validate();

    // In file mode this stays empty when no .fileinfo file is produced.
    string result = string.Empty;
    string toolkitPathDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
    // The executable must sit in the same directory as this assembly.
    string fileToLoad = Path.Combine(toolkitPathDirectory, "Autodesk.GeometryToolkit.exe");

    // This is declared outside the try so the finally block can delete the temporary options file
    // on both success and failure.
    string jsonFilePath = "";

    // Run Geometry toolkit
    try
    {
      using (Process procToRun = new Process())
      {
        procToRun.StartInfo.UseShellExecute = true;
        procToRun.StartInfo.FileName = fileToLoad;
        procToRun.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        // The options are serialized once before the mode split. This can throw, and it fills
        // generated ids on the output options.
        string options = this.ToJSON().ToString();
        if (usePipe)
        {
          // Create a pipe for communication
          string pipeName = jsonFilePath = Guid.NewGuid().ToString();
          procToRun.StartInfo.Arguments = "/pipe " + '\"' + pipeName + '\"';
          try
          {
            // Only one server instance is allowed, and the GUID name keeps concurrent runs on
            // separate pipes.
            using (var pipeServer = new NamedPipeServerStream(pipeName,
                                                              PipeDirection.InOut,
                                                              1))
            {
              // start the process after the pipe has been created
              procToRun.Start();
              ProcessManager.Add(procToRun);

              pipeServer.WaitForConnection();
              StreamWriter writer = new StreamWriter(pipeServer);
              writer.Write(options);
              // The pipe stays open for the reply, so the trailing null character is what marks
              // the end of the options text.
              writer.Write('\0');
              writer.Flush();
              if (OperatingSystem.IsWindows()) pipeServer.WaitForPipeDrain(); // not supported (throws) on other systems
              // and ask the client how it went
              using (StreamReader reader = new StreamReader(pipeServer))
              {
                // ReadToEnd returns only once the child closes its end, so the whole reply is read
                // before waiting for exit.
                string buffer = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(buffer))
                  throw new ToolkitException("Expected data not received from pipe");
                else
                  result = buffer;
              }
              // A non-zero exit code fails the run even when a reply was already received.
              procToRun.WaitForExit();
              // and ask the client how it went
              if (procToRun.ExitCode != 0)
                throw new ToolkitException(
                  "Toolkit exe returned non-zero exit code");
            }
          }
          catch (Exception e)
          {
            // The outer catch wraps this again, so callers see a ToolkitException nested inside
            // another.
            throw new ToolkitException(
              "Failed to process using pipe server", e);
          }
        }
        else
        {
          // Write the Options JSON string to a temporary file
          // Create a new GUID for the file name and then change the extension to .json.
          string tmpPath = Path.GetTempPath();
          jsonFilePath = Path.Combine(tmpPath,
                                      Path.ChangeExtension(Guid.NewGuid().ToString(), "json"));
          // The file must exist before the process starts, because the child reads its path from
          // the arguments.
          File.WriteAllText(jsonFilePath, options);

          // start the process after the file has been created
          procToRun.StartInfo.Arguments = "/file " + '\"' + jsonFilePath + '\"';
          procToRun.Start();

          procToRun.WaitForExit();
          // and ask the client how it went
          if (procToRun.ExitCode != 0)
            throw new ToolkitException(
              "Toolkit exe returned non-zero exit code");

          // Load the result from the "{temporary file}.fileinfo" file
          string file_info = jsonFilePath + ".fileinfo";
          // A missing .fileinfo file is not an error and yields an empty result. A present but
          // blank file throws.
          if (File.Exists(file_info))
          {
            string buffer = File.ReadAllText(file_info);
            if (string.IsNullOrWhiteSpace(buffer))
              throw new ToolkitException(
                "Expected data not received from source info file");
            else
              result = buffer;
          }
        }

      }
    }
    catch (Exception e)
    {
      throw new ToolkitException($"Error occurred when attempting to run GeometryToolkit.exe", e);
    }
    finally
    {
      // This runs on both success and failure. In pipe mode the name is a pipe name, not a created
      // file.
      if (File.Exists(jsonFilePath))
        File.Delete(jsonFilePath);
    }

    return result;
  }

  // This method is used to check any errors.
  public void Validate()
  {
    // Both option sets are required, and each one then applies its own validation.
    if (this.InOptions == null)
      throw new ValidationException("Toolkit: no input options have been specified.");
    if (this.OutOptions == null)
      throw new ValidationException("Toolkit: no output options have been specified.");
    this.InOptions.Validate();
    this.OutOptions.Validate();
  }

  // This is used defines the input options for Toolkit.
  public InputOptions? InOptions { get; set; }

  // This contains the output options for Toolkit.
  public OutputOptions? OutOptions { get; set; }



  public string? ProductName { get; set; }
  public string? HostSessionId { get; set; }
  public string? LogFile { get; set; }
  public bool OptionsCoverageTesting { get; set; }

  // Wait for a managed debugger to be attached in the GeometryToolkit client process.
  public bool WaitForAttachedDebugger { get; set; }

  // Converts Toolkit instance into a JSON object
  public JObject ToJSON()
  {
    if (this.InOptions == null)
      throw new JSONSerializeException("Cannot serialize a null set of input options.");
    if (this.OutOptions == null)
      throw new JSONSerializeException("Cannot serialize a null set of output options.");

    // Input is serialized before output. The output ToJSON may assign generated ids as a side
    // effect.
    JObject _json = new JObject { { "input", this.InOptions.ToJSON() },
                                 { "output", this.OutOptions.ToJSON() } };
    // HostSessionId and EnableADP are sent only inside this block, and HostSessionId may be null
    // there.
    if (!string.IsNullOrWhiteSpace(ProductName))
    {
      _json["host-product-info"] = new JObject
      {
        ["product-name"] = this.ProductName,
        ["host-session-id"] = this.HostSessionId,
        ["enable-adp"] = this.EnableADP,
      };
    }
    if (!string.IsNullOrWhiteSpace(LogFile))
      _json["log-file"] = this.LogFile;
    if (this.OptionsCoverageTesting)
      _json["options-coverage-testing"] = true;
    // This flag is always written, even when false, unlike the optional keys above.
    _json["wait-for-attached-debugger"] = this.WaitForAttachedDebugger;
    return _json;
  }

  // This method converts the Toolkit instance into a JSON string.
  public override string ToString()
  {
    return ToJSON().ToString();
  }
}
