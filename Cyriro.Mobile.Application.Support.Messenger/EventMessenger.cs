/*
 * Routes messages to handlers by the compile-time type argument T: Subscribe appends a
 * subscription to the list stored for T, Publish snapshots that list and calls each handler, and
 * Unsubscribe removes one. All three share the injected dictionary and one static lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyriro.Mobile.Application.Support.Messenger
{
    public class EventMessenger : IEventMessenger
    {
        private readonly IDictionary<Type, IList> _subscribers;

        /// <summary>
        /// Static, so all EventMessenger instances serialize on this lock even when their
        /// dictionaries are separate.
        /// </summary>
        private static readonly object _lockObj = new object();

        public EventMessenger(Dictionary<Type, IList> subscribers)
        {
            _subscribers = subscribers;
        }

        public ISubscription<TMessageType> Subscribe<TMessageType>(Action<TMessageType> action)
        {
            var type = typeof(TMessageType);
            var sub = new Subscription<TMessageType>(action, this);
            lock (_lockObj)
            {
                // The first subscriber for a type creates its list; later ones are appended in
                // order.
                if (!_subscribers.TryGetValue(type, out IList value))
                {
                    value = new List<Subscription<TMessageType>>() { sub };
                    _subscribers.Add(type, value);
                }
                else
                {
                    value.Add(sub);
                }
            }
            return sub;
        }

        public void Publish<TMessageType>(TMessageType message)
        {
            var type = typeof(TMessageType);
            if (_subscribers.ContainsKey(type))
            {
                IList toNotify;
                lock (_lockObj)
                {
                    // Copying under the lock lets handlers subscribe or unsubscribe mid-loop
                    // without altering the list being enumerated.
                    toNotify = new List<ISubscription<TMessageType>>(_subscribers[type].Cast<ISubscription<TMessageType>>());
                }
                foreach (var observer in toNotify)
                {
                    var sub = (ISubscription<TMessageType>)observer;
                    // A subscription whose CreateAction returns null is skipped.
                    sub.CreateAction()?.Invoke(message);
                }
            }
        }

        public void Unsubscribe<TMessageType>(ISubscription<TMessageType> subscription)
        {
            var type = typeof(TMessageType);
            if (_subscribers.ContainsKey(type))
            {
                lock (_lockObj)
                {
                    _subscribers[type].Remove(subscription);
                }
            }
        }
    }
}
