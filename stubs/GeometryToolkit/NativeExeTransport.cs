// Part of the stand-ins for Autodesk's native exes (Autodesk.GeometryToolkit.exe, Autodesk.DesignTranslator.exe):
// the transport by which Toolkit.Run and Translator.Run hand over a request and take the answer. Shared as source:
// another stand-in links this file into its project.
using System.IO.Pipes;
using System.Text;

namespace StandIns;

public static class NativeExeTransport
{
    /// <summary>
    /// Serves one request, as the launcher sends it: "/file &lt;request.json&gt;" (the answer, if not empty, goes to
    /// "&lt;request.json&gt;.fileinfo") or "/pipe &lt;name&gt;" (the request is read from the named pipe up to a '\0',
    /// then the answer is written back and the pipe closed). Returns the exit code: 0, or 1 if the request could not
    /// be served.
    /// </summary>
    public static int Run(string[] args, Func<string, string> answer)
    {
        if (args.Length != 2 || (args[0] != "/file" && args[0] != "/pipe"))
        {
            Console.Error.WriteLine("usage: /file <request.json> | /pipe <pipe name>");
            return 1;
        }
        try
        {
            if (args[0] == "/file")
            {
                string reply = answer(File.ReadAllText(args[1]));
                if (!string.IsNullOrEmpty(reply))
                    File.WriteAllText(args[1] + ".fileinfo", reply);
                return 0;
            }
            using var pipe = new NamedPipeClientStream(".", args[1], PipeDirection.InOut);
            pipe.Connect(30000);
            var request = new MemoryStream();
            for (int b = pipe.ReadByte(); b > 0; b = pipe.ReadByte())
                request.WriteByte((byte)b);
            byte[] answerBytes = new UTF8Encoding(false).GetBytes(answer(Encoding.UTF8.GetString(request.ToArray())));
            pipe.Write(answerBytes);
            pipe.Flush();
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            return 1;
        }
    }
}
