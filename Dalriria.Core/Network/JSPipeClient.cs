using System.IO;
using System.IO.Pipes;

namespace Dalriria.Core.Network
{
    /// <summary>
    /// Writes one text to the named pipe of the running instance.
    /// </summary>
    public class JSPipeClient
    {
        public void Send(string text, string pipeName, int timeoutMs)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                client.Connect(timeoutMs);
                var writer = new StreamWriter(client);
                writer.Write(text);
                writer.Flush();
            }
        }
    }
}
