/*
 * Contracts for MessageManager listeners; ListenTo names the messages a listener receives through
 * ReceiveMessage.
 */
namespace Dalriria.Core.Messenger
{
    public interface IMessageListener
    {
        string[] ListenTo { get; set; }

        void ReceiveMessage(JSMessage msg);
    }

    public interface ISynchronousMessageListener
    {
        string[] SynchronousListenTo { get; set; }
    }
}
