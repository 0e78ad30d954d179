/*
 * Handle for one handler: Publish calls the delegate CreateAction returns; disposable.
 */
using System;

namespace Cyriro.Mobile.Application.Support.Messenger
{
    public interface ISubscription<in Tmessage> : IDisposable
    {
        Action<Tmessage> CreateAction();
    }
}
