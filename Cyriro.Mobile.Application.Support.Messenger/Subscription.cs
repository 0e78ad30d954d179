/*
 * A handle for one messenger subscription. It holds the callback that messages are delivered to,
 * and Dispose asks the owning EventMessenger to remove this subscription.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger
{
    public class Subscription<TMessageType> : ISubscription<TMessageType>
    {
        private readonly Action<TMessageType> _action;
        private readonly EventMessenger _messenger;

        public Subscription(Action<TMessageType> action, EventMessenger messenger)
        {
            _action = action;
            _messenger = messenger;
        }

        public Action<TMessageType> CreateAction()
        {
            return _action;
        }

        public void Dispose()
        {
            _messenger.Unsubscribe(this);
        }
    }
}
