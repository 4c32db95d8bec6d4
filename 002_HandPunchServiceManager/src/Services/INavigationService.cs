/*
 * Navigation contract whose every method returns an MvvmLight ViewModelBase; ShowFirstWindow is
 * overloaded by view name or by activation state.
 */
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;
using GalaSoft.MvvmLight;

namespace HandPunchServiceManager.Services
{
	public interface INavigationService
	{
		ViewModelBase ShowTab(ViewModelNames viewName);
		ViewModelBase ShowFirstWindow(ViewModelNames viewName);
		ViewModelBase ShowFirstWindow(ActivationState activationState);
        ViewModelBase ShowDbInstaller();
	}
}
