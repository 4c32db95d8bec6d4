/*
 * Broadcasts busy flags through the MVVM Light default messenger, tagging each with a token so
 * only recipients registered for that token receive it.
 */
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;

namespace HandPunchServiceManager.Services
{
    public static class MessengerBusy
    {
        public static void SetBusy(bool busy)
        {
            Messenger.Default.Send(busy, MessagesToken.IsBusy);
        }

        public static void SetBusySearch(bool busy)
        {
            Messenger.Default.Send(busy, MessagesToken.IsBusySearch);
        }
    }
}
