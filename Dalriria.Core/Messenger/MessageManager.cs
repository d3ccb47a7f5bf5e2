/*
 * One shared instance holds the listener lists; adding takes a lock, and SendMessage copies the
 * list under that lock and then calls listeners outside it. A listener may therefore send further
 * messages or add listeners while it is being called without deadlocking, and such nested messages
 * are delivered before the outer loop goes on.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalriria.Core.Messenger
{
    /// <summary>
    /// Delivers each message on the sender's thread to every listener whose ListenTo holds its name,
    /// in the order the listeners were added.
    /// </summary>
    public class MessageManager
    {
        #region Private Variables

        /// <summary>
        /// Created once when the type loads and handed out by Shared, so all components hold this
        /// same instance.
        /// </summary>
        private static readonly MessageManager _shared = new MessageManager();
        private readonly List<IMessageListener> _listeners = new List<IMessageListener>();
        private readonly List<ISynchronousMessageListener> _synchronousListeners = new List<ISynchronousMessageListener>();

        #endregion

        #region Public Funcs

        public static MessageManager Shared
        {
            get
            {
                return _shared;
            }
        }

        public void AddMessageListener(IMessageListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        public void AddSynchronusMessageListener(ISynchronousMessageListener listener)
        {
            lock (_synchronousListeners)
            {
                _synchronousListeners.Add(listener);
            }
        }

        public void SendMessage(JSMessage msg)
        {
            IMessageListener[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners)
            {
                // A listener whose ListenTo is null receives nothing; names are compared by
                // ordinal string equality.
                if (listener.ListenTo != null && listener.ListenTo.Contains(msg.Name))
                {
                    listener.ReceiveMessage(msg);
                }
            }
        }

        #endregion
    }
}
