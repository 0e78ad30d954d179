/*
 * Carries no data; subscribers to its type react to its arrival alone.
 */
namespace Cyriro.Mobile.Application.Support.Messenger.Messages
{
    public class AutoSignoutWarningMessage
    {
        public AutoSignoutWarningMessage()
        {
        }
    }
}
