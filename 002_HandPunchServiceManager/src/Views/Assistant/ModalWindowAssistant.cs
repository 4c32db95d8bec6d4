using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;

namespace HandPunchServiceManager.Views.Assistant
{
    /// <summary>
    /// Joins a modal window to its view model: the window closes when the view model sends its reply
    /// message, and closing it from the title bar runs the view model's cancel command, as its Cancel
    /// button does. The reply closes the window only once, and a close never cancels a second time.
    /// </summary>
    public static class ModalWindowAssistant
    {
        public static void CloseOnReply<TMessage>(Window window, object token, Func<ICommand> cancelCommand)
        {
            bool isAnswered = false;
            Messenger.Default.Register<TMessage>(window, token, reply =>
            {
                if (isAnswered)
                {
                    return;
                }
                isAnswered = true;
                window.Close();
            });
            window.Closing += (s, e) =>
            {
                if (isAnswered)
                {
                    return;
                }
                isAnswered = true;
                cancelCommand().Execute(null);
            };
            window.Closed += (s, e) => Messenger.Default.Unregister(window);
        }
    }
}
