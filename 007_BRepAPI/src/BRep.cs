using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.IO.MemoryMappedFiles;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Autodesk.NativeInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryToolkit;

namespace Autodesk.GeometryUtilities.BRepAPI
{
	#region IO

	/// <summary>
	///  Collection of functions for converting BREP Topology Elements into other representations
	/// </summary>
	public static class IO
	{

		#region Public Methods


		/// <summary>
		///  Creates and returns the Mesh representation of the BREP Topology elements ( Bodies,Faces)
		/// </summary>
		/// <param name="brepBody">Source for the BRep Data</param>
		/// <returns></returns>
		public static Mesh BRepToMesh(Body brepBody)
		{
			// Uses default tessellation settings and goes through the two-argument overload, so
			// seams are still added to brepBody before it is serialized.
			BRepToMeshOptions toMeshOptions = new BRepToMeshOptions();
			return BRepToMesh(brepBody, toMeshOptions);
		}

		/// <summary>
		///  Creates and returns the Mesh representation of the BREP Topology elements (Body, list of Face) 
		/// </summary>
		/// <param name="brepBody">Source for the BRep Data</param>
		/// <param name="toMeshOptions">Options used to carry information about how BRepMesh will create triangles(mesh) for the BREP</param>
		/// <returns></returns>
		public static Mesh BRepToMesh(Body brepBody, BRepToMeshOptions toMeshOptions)
		{
			// Add seams for periodic faces BEFORE serialization
			SeamBuilder.AddSeamsForPeriodicFaces(brepBody);

			// Step 1 - Determine memory-mapped file name - BinarySerializer
			String fileName = BRepBinarySerializer.GetMemoryMappedFileName(brepBody);

			// Step 2 - Serialize the BRep body into memory-mapped file - BinarySerializer
			BRepBinarySerializer.SerializeToMemoryMappedFile(brepBody, fileName);

			// Create a list of Sources from the file names collected in PartFullPaths
			Source source = new Source { Name = fileName };
			// The body is handed to the toolkit by its mapped-file name, and the reply uses that
			// same name as its top-level key. fileName must therefore stay the same from
			// serializing through to parsing.
			List<Source> sources = new List<Source>();
			sources.Add(source);
			// Use this List to set the Source property of an SATOutputOptions object.
			BREPAPIInputOptions inOptions =
				new BREPAPIInputOptions
				{
					Sources = sources,
					BRepToMeshOptions = toMeshOptions
				};

			// Create a mesh object to receive the result
			Mesh OutputMesh = new Mesh();

			// Get the .\JSON directory
			string outputFolder = MeshIO.TempJSONPath(OutputMesh);

			// Create the MESHAPI Output options and set the mesh ID so that we can get it back.
			MESHAPIOutputOptions outOptions =
				new MESHAPIOutputOptions
				{
					OutputFolder = outputFolder,
					MeshId = OutputMesh.ID
				};

			// this will hold the output mesh file name
			String outputfileName = null;
			// Declared outside the try so that both catch and finally can dispose it. Disposing a
			// MemoryMappedFile twice does nothing more.
			MemoryMappedFile? meshMemoryMappedFile = null;

			try
			{
				string resultString = null;

				// Run the BRepAPI Toolkit using our
				if (!RunGeometryToolkit(inOptions, outOptions, ref resultString))
				{
					throw new MeshException("Error in RunGeometryToolkit");
				}

				// Parse JSON to find memory-mapped file name in output
				JObject jsonObject = JObject.Parse(resultString);

				// An empty JSON object skips the whole read, and the method then returns null
				// instead of throwing.
				if (jsonObject.HasValues)
				{
					// Check for error
					var fileKey = fileName;
					// The toolkit reports a failure for a source under its key plus a suffix. For
					// a source named "body1", the error arrives under "body1_ToolkitError".
					var errorKey = fileKey + "_ToolkitError";
					if (jsonObject != null && jsonObject.ContainsKey(errorKey))
					{
						throw new MeshException(jsonObject[errorKey]?.ToString() ?? "Unknown error");
					}

					// Get file names from output
					if (jsonObject != null && jsonObject.ContainsKey(fileKey))
					{
						// A value under the key that is not an object leaves outputfileName null,
						// which ends in the exception below.
						var outfile = jsonObject[fileKey] as JObject;
						if (outfile != null && outfile.ContainsKey("outputFile"))
						{
							outputfileName = outfile["outputFile"].ToString();
						}
					}

					if (string.IsNullOrEmpty(outputfileName))
					{
						throw new MeshException("Cannot find memory-mapped file name in toolkit response");
					}

					// Health check: Verify the backing file exists before attempting deserialization
					var backingFilePath = Path.Combine(outputFolder, outputfileName + ".tmp");
					// The reply gives only a bare name, and the data is looked for at outputFolder
					// plus that name plus ".tmp". For example, "m1" becomes outputFolder\m1.tmp.
					if (!File.Exists(backingFilePath))
					{
						throw new MeshException($"Backing file not found at '{backingFilePath}'. C++ toolkit may have failed to create the memory-mapped file.");
					}

					// Health check: Verify the file is not empty
					var fileInfo = new FileInfo(backingFilePath);
					// Mapping with capacity 0 takes the file size as the capacity, and a
					// zero-length file cannot be mapped that way. Rejecting it here gives a
					// clearer message.
					if (fileInfo.Length == 0)
					{
						throw new MeshException($"Backing file '{backingFilePath}' is empty. C++ toolkit may have failed to write data.");
					}

					// Use the generated file as backing for the .NET memory-mapped file
					// The file must remain open for the duration of the memory-mapped file lifetime
					using (var backingFileStream = new FileStream(backingFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						// leaveOpen: false hands the stream to the mapping, so disposing the
						// mapping also closes the file. FileShare.Read still lets other readers
						// open it. The view below uses offset 0 and size 0, which maps the whole
						// file.
						meshMemoryMappedFile = MemoryMappedFile.CreateFromFile(
						   backingFileStream,
						   null,
						   0,
						   MemoryMappedFileAccess.Read,
						   HandleInheritability.None,
						   leaveOpen: false);

						// Read mesh from memory-mapped file using DeserializeMeshFromAccessor
						// This method does NOT delete the temporary file
						using (var accessor = meshMemoryMappedFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
						{
							// OutputMesh also takes tempMesh's ID, so the returned ID can differ
							// from the one passed as MeshId and used for the temp folder.
							Mesh tempMesh = MeshBinaryDeserializer.DeserializeMeshFromAccessor(accessor);

							// Copy mesh data to OutputMesh
							OutputMesh.ID = tempMesh.ID;
							OutputMesh.MeshColor = tempMesh.MeshColor;
							OutputMesh.WantOutputColorInfo = tempMesh.WantOutputColorInfo;
							OutputMesh.Vertices = tempMesh.Vertices;
							OutputMesh.Faces = tempMesh.Faces;
						}
					}

					// Memory-mapped file will be disposed in finally block
					return OutputMesh;
				}
			}
			catch (Exception ex)
			{
				// Dispose memory-mapped file on exception
				meshMemoryMappedFile?.Dispose();
				// Every failure, including the MeshExceptions thrown above, leaves through here
				// rewrapped with the "Failed to read mesh" prefix. The finally block still runs
				// afterwards.
				BRepBinarySerializer.DisposeMemoryMappedFile(fileName);
				throw new MeshException($"Failed to read mesh from memory-mapped file: {ex.Message}", ex);
			}
			finally
			{
				// Ensure memory-mapped file is disposed
				meshMemoryMappedFile?.Dispose();
				// release the memory mapped file
				BRepBinarySerializer.DisposeMemoryMappedFile(fileName);

				// Clean up temporary output file (safe to do after copying data)
				if (!string.IsNullOrEmpty(outputfileName))
				{
					// This runs after the mesh data has been taken over, so the backing file is no
					// longer read. It is skipped when the reply never named a file.
					BRepBinarySerializer.CleanupTemporaryFile(outputfileName, outputFolder);
				}
			}

			// Reached only when the toolkit returned an empty JSON object.
			return null;
		}

		/// <summary>
		///  Creates and returns the Mesh representation of the BRep Topology elements ( Body, list of Face, SATToMeshOptions) 
		///  When SAT file name is provided instead of SAT body
		/// </summary>
		/// <param name="asmFileName">Source for the BRep Data</param>
		/// <returns></returns>
		public static Mesh BRepToMesh(string asmFileName)
		{
			// Same as the three-argument overload, with default options and no part selection.
			BRepToMeshOptions toMeshOptions = new BRepToMeshOptions();
			return BRepToMesh(asmFileName, toMeshOptions, null);
		}

		/// <summary>
		///  Creates and returns the Mesh representation of the BRep Topology elements ( Body, list of Face, SATToMeshOptions)
		///  When SAT file name is provided instead of SAT body
		/// </summary>
		/// <param name="asmFileName">Source for the BRep Data</param>
		/// <param name="toMeshOptions">Options used to carry information about how BRepMesh will create triangles(mesh) for the BREP</param>
		/// <returns></returns>
		public static Mesh BRepToMesh(string asmFileName, BRepToMeshOptions toMeshOptions)
		{
			return BRepToMesh(asmFileName, toMeshOptions, null);
		}

		/// <summary>
		///  Creates and returns the Mesh representation of the BRep Topology elements ( Body, list of Face, SATToMeshOptions)
		///  When SAT file name is provided instead of SAT body
		/// </summary>
		/// <param name="asmFileName">Source for the BRep Data</param>
		/// <param name="sourceInfo">Info about the choice of SAT file parts</param>
		/// <returns></returns>
		public static Mesh BRepToMesh(string asmFileName, SourceInfo sourceInfo)
		{
			BRepToMeshOptions toMeshOptions = new BRepToMeshOptions();
			return BRepToMesh(asmFileName, toMeshOptions, sourceInfo);
		}

		/// <summary>
		///  Creates and returns the Mesh representation of the BREP Topology elements ( Body, list of Face, SATToMeshOptions)
		/// </summary>
		/// <param name="asmFileName">Source for the BRep Data</param>
		/// <param name="toMeshOptions">Options used to carry information about how BRepMesh will create triangles(mesh) for the BREP</param>
		/// <param name="sourceInfo">Info about the choice of SAT file parts</param>
		/// <returns></returns>
		public static Mesh BRepToMesh(string asmFileName, BRepToMeshOptions toMeshOptions, SourceInfo sourceInfo)
		{
			// Here the source is a file on disk, so nothing is serialized, no seams are added and
			// no input mapping is released. Error and result keys are asmFileName exactly as
			// passed.
			Mesh OutputMesh = new Mesh();

			// Create a list of Sources from the file names collected in PartFullPaths
			Source source = new Source { Name = asmFileName };
			List<Source> sources = new List<Source>();
			sources.Add(source);
			// Use this List to set the Source property of an SATOutputOptions object.
			SATInputOptions inOptions =
				new SATInputOptions
				{
					Sources = sources,
					BRepToMeshOptions = toMeshOptions
				};
			// Without sourceInfo, SourceInfos is left unset and no part selection is sent.
			if (sourceInfo != null)
			{
				// Use this List to set the SourceInfos property of SATOutputOptions object
				inOptions.SourceInfos = new List<SourceInfo>() { sourceInfo };
			}

			// Get the .\JSON directory
			string outputFolder = MeshIO.TempJSONPath(OutputMesh);

			// Create the MESHAPI Output options and set the mesh ID so that we can get it back.
			MESHAPIOutputOptions outOptions =
				new MESHAPIOutputOptions
				{
					OutputFolder = outputFolder,
					MeshId = OutputMesh.ID
				};

			// this will hold the output mesh file name
			String outputfileName = null;
			MemoryMappedFile? meshMemoryMappedFile = null;

			try
			{
				string resultString = null;

				// Run the BRepAPI Toolkit using our
				if (!RunGeometryToolkit(inOptions, outOptions, ref resultString))
				{
					throw new MeshException("Error in RunGeometryToolkit");
				}

				// Parse JSON to find memory-mapped file name in output
				JObject jsonObject = JObject.Parse(resultString);

				if (jsonObject.HasValues)
				{
					// Check for error
					var fileKey = asmFileName;
					var errorKey = fileKey + "_ToolkitError";
					if (jsonObject != null && jsonObject.ContainsKey(errorKey))
					{
						throw new MeshException(jsonObject[errorKey]?.ToString() ?? "Unknown error");
					}

					// Get file names from output
					if (jsonObject != null && jsonObject.ContainsKey(fileKey))
					{
						var outfile = jsonObject[fileKey] as JObject;
						if (outfile != null && outfile.ContainsKey("outputFile"))
						{
							outputfileName = outfile["outputFile"].ToString();
						}
					}

					if (string.IsNullOrEmpty(outputfileName))
					{
						throw new MeshException("Cannot find memory-mapped file name in toolkit response");
					}

					// Health check: Verify the backing file exists before attempting deserialization
					var backingFilePath = Path.Combine(outputFolder, outputfileName + ".tmp");
					if (!File.Exists(backingFilePath))
					{
						throw new MeshException($"Backing file not found at '{backingFilePath}'. C++ toolkit may have failed to create the memory-mapped file.");
					}

					// Health check: Verify the file is not empty
					var fileInfo = new FileInfo(backingFilePath);
					if (fileInfo.Length == 0)
					{
						throw new MeshException($"Backing file '{backingFilePath}' is empty. C++ toolkit may have failed to write data.");
					}

					// Use the generated file as backing for the .NET memory-mapped file
					// The file must remain open for the duration of the memory-mapped file lifetime
					using (var backingFileStream = new FileStream(backingFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						meshMemoryMappedFile = MemoryMappedFile.CreateFromFile(
						   backingFileStream,
						   null,
						   0,
						   MemoryMappedFileAccess.Read,
						   HandleInheritability.None,
						   leaveOpen: false);

						// Read mesh from memory-mapped file using DeserializeMeshFromAccessor
						// This method does NOT delete the temporary file
						using (var accessor = meshMemoryMappedFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
						{
							Mesh tempMesh = MeshBinaryDeserializer.DeserializeMeshFromAccessor(accessor);

							// Copy mesh data to OutputMesh
							OutputMesh.ID = tempMesh.ID;
							OutputMesh.MeshColor = tempMesh.MeshColor;
							OutputMesh.WantOutputColorInfo = tempMesh.WantOutputColorInfo;
							OutputMesh.Vertices = tempMesh.Vertices;
							OutputMesh.Faces = tempMesh.Faces;
						}
					}

					// Memory-mapped file will be disposed in finally block
					return OutputMesh;
				}
			}
			catch (Exception ex)
			{
				// Dispose memory-mapped file on exception
				meshMemoryMappedFile?.Dispose();
				// Every failure, including the MeshExceptions above, is rewrapped here. The
				// finally block still removes the output file when its name was read.
				throw new MeshException($"Failed to read mesh from memory-mapped file: {ex.Message}", ex);
			}
			finally
			{
				// Ensure memory-mapped file is disposed
				meshMemoryMappedFile?.Dispose();

				// Clean up temporary output file (safe to do after copying data)
				if (!string.IsNullOrEmpty(outputfileName))
				{
					BRepBinarySerializer.CleanupTemporaryFile(outputfileName, outputFolder);
				}
			}

			// Reached only when the toolkit returned an empty JSON object.
			return null;
		}

		/// <summary>
		///  Converts the Brep Body to ASM file.
		/// </summary>
		/// <param name="brepBody">Brep Body object</param>
		/// <param name="fileName">Path to store the ASM file</param>
		/// <param name="options">File save options</param>
		public static void BRepToAsmFile(Body brepBody, string fileName, BRepSaveOptions options = null)
		{
			// These checks run before seams are added, so a rejected call leaves brepBody
			// unchanged.
			if (brepBody == null)
				throw new ArgumentNullException(nameof(brepBody));
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentNullException(nameof(fileName));

			if (options == null)
				options = new BRepSaveOptions();

			// Add seams for periodic faces BEFORE serialization
			SeamBuilder.AddSeamsForPeriodicFaces(brepBody);

			// CreateDirectory also creates any missing parent folders.
			if (!Directory.Exists(options.OutputDirectory))
				Directory.CreateDirectory(options.OutputDirectory);

			// Determine output format and extension
			bool useText = options.Format == default(BRepSaveFormat) || options.Format == BRepSaveFormat.SAT;
			// The extension is always appended, so fileName should come without one. "part" with
			// SAB becomes "part.sab", while "part.sat" with SAT becomes "part.sat.sat".
			switch (options.Format)
			{
				case BRepSaveFormat.SMT:
					fileName = fileName + ".smt";
					break;
				case BRepSaveFormat.SMB:
					fileName = fileName + ".smb";
					break;
				case BRepSaveFormat.SAT:
					fileName = fileName + ".sat";
					break;
				case BRepSaveFormat.SAB:
					fileName = fileName + ".sab";
					break;
				// Format values not named above get ".smt" when they equal the enum's default
				// value and ".smb" otherwise.
				default:
					// Default: use text format with .smt extension
					fileName = useText ? fileName + ".smt" : fileName + ".smb";
					break;
			}

			// If fileName is already rooted, Path.Combine returns it unchanged and OutputDirectory
			// is ignored.
			string filePath = Path.Combine(options.OutputDirectory, fileName);
			// Kept outside the try so that finally releases the mapping only once a name has been
			// obtained.
			string? inputMemoryMappedFile = null;

			try
			{
				// Step 1 - Determine memory-mapped file name
				inputMemoryMappedFile = BRepBinarySerializer.GetMemoryMappedFileName(brepBody);

				// Step 2 - Serialize the BRep body into memory-mapped file
				BRepBinarySerializer.SerializeToMemoryMappedFile(brepBody, inputMemoryMappedFile);

				// Create source from memory-mapped file
				Source source = new Source { Name = inputMemoryMappedFile };
				List<Source> sources = new List<Source> { source };

				// Configure input options
				BREPAPIInputOptions inOptions = new BREPAPIInputOptions
				{
					Sources = sources
				};

				// Configure SAT output options
				SATOutputOptions outOptions = new SATOutputOptions
				{
					FilePath = filePath,
					Type = SATOutputOptions.FormatType.SAT,
					IsText = useText
				};

				// Run GeometryToolkit
				string resultString = null;
				if (!RunGeometryToolkit(inOptions, outOptions, ref resultString))
				{
					throw new Exception("Error running GeometryToolkit.");
				}

				// Parse output to verify success
				JObject jsonObject = JObject.Parse(resultString);
				// An empty reply, or one without the source key, ends the call normally without
				// checking that the file was written.
				if (jsonObject.HasValues)
				{
					var fileKey = inputMemoryMappedFile;
					var errorKey = fileKey + "_ToolkitError";
					if (jsonObject.ContainsKey(errorKey))
					{
						throw new Exception(jsonObject[errorKey]?.ToString() ?? "Unknown error");
					}

					if (jsonObject.ContainsKey(fileKey))
					{
						var outfile = jsonObject[fileKey] as JObject;
						if (outfile != null && outfile.ContainsKey("outputFile"))
						{
							var outputFilePath = outfile["outputFile"]?.ToString();
							// Here outputFile is treated as a full path and checked with
							// File.Exists. In the mesh flow it is a bare name under outputFolder.
							if (string.IsNullOrWhiteSpace(outputFilePath) || !File.Exists(outputFilePath))
							{
								throw new Exception($"GeometryToolkit reported success but ASM file was not created at '{outputFilePath}'.");
							}
						}
						else
						{
							throw new Exception("Could not find output file information in GeometryToolkit response.");
						}
					}
				}
			}
			finally
			{
				// Cleanup resources
				if (!string.IsNullOrEmpty(inputMemoryMappedFile))
				{
					// Released on success and failure alike; the written ASM file itself is kept.
					BRepBinarySerializer.DisposeMemoryMappedFile(inputMemoryMappedFile);
				}
			}
		}

		#endregion

		#region Private Methods

		// Calls the Brep API Toolkit and provides the input output options (Toolkit clas is there in utilties toolkit)
		// Change the status based on the success or failure. Exceptions from executable are handled here

		private static bool RunGeometryToolkit(InputOptions pOptions, OutputOptions cOptions, ref string inOutPipeString)
		{
			// Returns true whenever Run completes. Any exception is logged with its stack and
			// rethrown as MeshException carrying only the message, without the inner exception.
			Logger toolkitLog = new Logger();
			using (ToolkitLogger logger = new ToolkitLogger(toolkitLog))
			{
				bool ok = false;

				try
				{
					//Prepare to run the  geometry toolkit
					Toolkit client = new Toolkit
					{
						InOptions = pOptions,
						OutOptions = cOptions,
						WaitForAttachedDebugger = false,
					};

					if (logger.IsLogging)
					{
						client.LogFile = logger.LogFile;
					}
					toolkitLog.Log(Logger.Level.INFO, string.Format("Running GeometryToolkit:{0}", client.DllVersion), null);

					// Run
					inOutPipeString = client.Run(true);

					if (!String.IsNullOrWhiteSpace(inOutPipeString))
					{
						try
						{
							// A parse failure is swallowed here. Malformed output then fails at
							// the caller's own JObject.Parse, inside the caller's try.
							JObject.Parse(inOutPipeString);
						}
						catch (System.Exception)
						{
							// Exception processing JSON from toolkit
						}
					}

					// OK if no exception
					ok = true;
				}
				catch (Exception ex)
				{
					toolkitLog.Log(Logger.Level.ERROR, String.Format("Failed to write/read data to/from client process: {0} {1}", ex.Message, ex.StackTrace), null);
					throw new MeshException($"Cannot run Toolkit.{ex.Message}");
				}
				return ok;
			}
		}

		#endregion

	}

	#endregion
}
