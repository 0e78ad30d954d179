/*
 * Declares the publish/subscribe contract: handlers are registered and removed per message type,
 * and Publish delivers a message to them.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger
{
    public interface IEventMessenger
    {
        ISubscription<TMessageType> Subscribe<TMessageType>(Action<TMessageType> action);

        void Publish<TMessageType>(TMessageType message);

        void Unsubscribe<TMessageType>(ISubscription<TMessageType> subscription);
    }
}
