using System;
using Dalriria.Core.Messenger;

namespace Dalriria.Core.Utils
{
    /// <summary>
    /// Registered by Program; no message of this program reaches it.
    /// </summary>
    public class ShortcutManager : IMessageListener, ISynchronousMessageListener, IDisposable
    {
        public string[] ListenTo { get; set; }

        public string[] SynchronousListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
        }

        public void Dispose()
        {
        }
    }
}
