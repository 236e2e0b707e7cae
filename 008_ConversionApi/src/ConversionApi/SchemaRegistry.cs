/*
 * Holds JSON schema strings and can write them to a temporary file, one compacted object per line,
 * whose path is kept in SchemaFile until RemoveFile deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class SchemaRegistry : List<string>
    {
        internal string SchemaFile { get; private set; }

        internal void OutputToFile()
        {
            try
            {
                // Each call writes a fresh GUID-named file in the temp directory.
                var filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

                using (var stream = new StreamWriter(filename, false))
                {
                    foreach (var entry in this)
                    {
                        // Parse throws for text that is not a JSON object. The catch wraps that
                        // error as SchemaException, and SchemaFile is set only after every entry
                        // has been written.
                        JObject jo = JObject.Parse(entry);
                        var formatted = jo.ToString(Newtonsoft.Json.Formatting.None);
                        stream.WriteLine(formatted);
                    }
                }

                SchemaFile = filename;
            }
            catch (Exception ex)
            {
                throw new Exceptions.SchemaException("One or more schemas are not valid JSON.", ex);
            }
        }

        internal void RemoveFile()
        {
            if (SchemaFile == null)
            {
                return;
            }

            try
            {
                File.Delete(SchemaFile);
            }
            finally
            {
                // The path is cleared even when Delete throws. The exception still propagates, but
                // a second call then returns early.
                SchemaFile = null;
            }
        }
    }
}
