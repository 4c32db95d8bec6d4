/*
 * Dialog contract: the busy indicator has a show and hide pair, error and warning return nothing,
 * and confirmation, information and hand selection return a bool.
 */
namespace HandPunchServiceManager.Services
{
	public interface IDialogService
	{
        void ShowBusyIndicator();
        void HideBusyIndicator();
        void ShowError(string title, string message);
		void ShowWarning(string title, string message);
        bool ShowConfirmation(string title, string message);
        bool ShowInformation(string title, string message);
        bool ShowSelectionHand(string title, string message);
        void CloseApplication();
	}
}
