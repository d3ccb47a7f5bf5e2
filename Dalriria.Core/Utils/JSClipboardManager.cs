using Dalriria.Core.Messenger;

namespace Dalriria.Core.Utils
{
    /// <summary>
    /// Registered by Program; no message of this program reaches it.
    /// </summary>
    public class JSClipboardManager : IMessageListener
    {
        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
        }
    }
}
