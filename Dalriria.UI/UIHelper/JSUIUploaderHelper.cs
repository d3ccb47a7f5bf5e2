using Dalriria.Core.Messenger;

namespace Dalriria.UI.UIHelper
{
    /// <summary>
    /// Registered by Program; no message of this program reaches it.
    /// </summary>
    public class JSUIUploaderHelper : IMessageListener
    {
        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
        }
    }
}
