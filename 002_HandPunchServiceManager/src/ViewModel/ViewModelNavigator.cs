/*
 * Maps a navigation target name to the view model to show, resolving it from the container that
 * ViewModelLocator sets up. GoToViewModel recognises only the Devices name, which yields the
 * TabControlViewModel. The generic helper returns the instance it is given when that is not null
 * and otherwise asks the service locator for a T.
 */
using System;
using CommonServiceLocator;
using HandPunchServiceManager.Services;
using GalaSoft.MvvmLight;


namespace HandPunchServiceManager.ViewModel
{
    public class ViewModelNavigator
    {
        #region Fields
        private readonly IDataService _DataService;
        private TabControlViewModel _DevicesControlViewModel;
        public ViewModelBase CurrentViewModel { get; set; }
        #endregion

        
        #region Custom Methods
        public ViewModelNavigator(IDataService dataService)
        {
            _DataService = dataService;
        }
        public ViewModelBase GoToViewModel(ViewModelNames viewModelName)
        {
            if (viewModelName == ViewModelNames.Devices)
                return GetViewModelLazzyInitializing<TabControlViewModel>(_DevicesControlViewModel);
            // Any name other than Devices ends here with an exception.
            throw new Exception("Invalid ViewModel Name");
        }
        private ViewModelBase GetViewModelLazzyInitializing<T>(ViewModelBase viewModel) where T : ViewModelBase
        {
            if (viewModel == null)
                viewModel = ServiceLocator.Current.GetInstance<T>();
            return viewModel;
        }
        #endregion
    }
}
