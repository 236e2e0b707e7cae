/*
 * Runs a dedicated thread that serves the named pipe "RevitPipe" one client at a time and reads
 * one short text command per connection. "TriggerCommand" is passed to
 * PluginEntry._thisApp.TriggerExternalEvent, and "FlushReportCommand" starts a report flush on the
 * thread pool.
 */
using Autodesk.Revit.UI;
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using BaseRevitConnector.Common;
using System.Threading.Tasks;

namespace RevitConnector
{
    public class ExternalEventListener
    {
        private Thread pipeThread;
        private NamedPipeServerStream pipeServer;

        public void StartListening()
        {
            // Each call starts another listener thread, and only the latest one is kept in the
            // field.
            pipeThread = new Thread(ListenForExternalEvents);
            pipeThread.Start();
        }

        private void ListenForExternalEvents()
        {
            // Create a named pipe server
            try
            {
                while (true)
                {
                    using (pipeServer = new NamedPipeServerStream("RevitPipe", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        pipeServer.WaitForConnection();

                        // Read the command from the pipe
                        byte[] buffer = new byte[256];
                        // Makes a single read of up to 256 bytes. Longer commands are cut short
                        // and then match nothing. Trailing NUL padding is trimmed, so
                        // "TriggerCommand\0\0" still matches.
                        int numBytesRead = pipeServer.Read(buffer, 0, buffer.Length);
                        if (numBytesRead > 0)
                        {
                            string command = Encoding.UTF8.GetString(buffer, 0, numBytesRead);
                            command = command.TrimEnd('\0');
                            if (command == "TriggerCommand")
                            {
                                PluginEntry._thisApp.TriggerExternalEvent();
                            }
                            if (command == "FlushReportCommand")
                            {
                                // The flush is started but not awaited, so the loop goes straight
                                // back to waiting for the next client.
                                Task.Run(() => Report.ExtentReport.FlushReports());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves the while loop, so once it is logged the pipe is no longer
                // served.
                PluginEntry.Logger?.Error(ex);
            }
            finally
            {
                // Clean up
                pipeServer?.Close();
            }
        }
    }
}
