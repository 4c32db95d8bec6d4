/*
 * Runs a tab strip: it tracks which tab view model is shown, which tabs are visible or enabled,
 * and passes cached state to a tab when it is selected. The constructor first registers Messenger
 * handlers, then sets tab visibility and the first tab from the FullVersion setting. These
 * handlers store locations, an activation state and a locations-changed flag sent by other parts
 * of the program. When a tab is selected, the command swaps TabViewModel through the navigation
 * service and then resends the stored values under tokens chosen for that tab.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Properties;
using HandPunchServiceManager.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Holds no tab content itself; each tab's view model comes from the navigation service, and
    /// its other collaborators reach it only through Messenger tokens.
    /// </summary>
    public class TabControlViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;

        /// <summary>
        /// Keeps its default value until an ActivationStateToTabControl message arrives; it is
        /// forwarded only when the Service or Devices tab is selected.
        /// </summary>
        private ActivationState _ActivationState;

        /// <summary>
        /// Stays false until an IsLocationsChangedToTabControl message arrives, and is forwarded
        /// only to the UserBackup tab.
        /// </summary>
        private bool _IsLocationsChanged;
        /// <summary>
        /// Null until a SendLocationsToTabControl message arrives; it is sent as it stands on every
        /// tab selection, so an early selection sends null.
        /// </summary>
        private IEnumerable<Location> _Locations;

        private RelayCommand<ItemCollection> _TabSelectionChangedCommand;
        public RelayCommand<ItemCollection> TabSelectionChangedCommand
        {
            get
            {
                return this._TabSelectionChangedCommand
                  ?? (this._TabSelectionChangedCommand = new RelayCommand<ItemCollection>(
                  (collection) =>
                  {
                      // The header text of the selected RadTabItem is the only source of the tab's
                      // identity, so headers must match ViewModelNames members once spaces are
                      // removed.
                      var headerOfSelectedTabItem = collection.OfType<RadTabItem>()
                          .FirstOrDefault(ti => ti.IsSelected)
                          .Header.ToString();

                      var vm = ViewModelNames.Locations;
                      // Spaces are stripped before the case-sensitive parse, so a header
                      // "Attendance Log" becomes "AttendanceLog" and parses to
                      // ViewModelNames.AttendanceLog.
                      Enum.TryParse(headerOfSelectedTabItem.Replace(" ", ""), out vm);

                      // The new tab view model is shown before any of the messages below are sent.
                      this.TabViewModel = _NavigationService.ShowTab(vm);

                      // Each selection of the error log tab sends a fresh start signal, so the log
                      // is asked to load every time, not just the first time.
                      if (vm == ViewModelNames.ErrorLog)
                      {
                          Messenger.Default.Send<bool>(true, MessagesToken.StartLoadErrorLog);
                      }
                      else if(vm == ViewModelNames.UserBackup)
                      {
                          Messenger.Default.Send(this._IsLocationsChanged, MessagesToken.IsLocationsChangedToUserBackup);
                      }
                      else if(vm == ViewModelNames.Service)
                      {
                          Messenger.Default.Send(this._ActivationState, MessagesToken.ActivationStateToService);
                      }
                      else if(vm == ViewModelNames.Devices)
                      {
                          Messenger.Default.Send(this._ActivationState, MessagesToken.ActivationStateToDevices);
                      }

                      var token = GetTokenLocationsToSelectedTab(vm);
                      Messenger.Default.Send<IEnumerable<Location>>(this._Locations, token);
                  }, 
                  false));
            }
        }

        /// <summary>
        /// Maps four tab names to their location tokens; every other name falls through to the
        /// default.
        /// </summary>
        private MessagesToken GetTokenLocationsToSelectedTab(ViewModelNames viewModelName)
        {
            switch (viewModelName)
            {
                case ViewModelNames.Devices:
                    return MessagesToken.SendLocationsToDevices;
                case ViewModelNames.AttendanceLog:
                    return MessagesToken.SendLocationsToAttLogs;
                case ViewModelNames.UserBackup:
                    return MessagesToken.SendLocationsToUserBackup;
                case ViewModelNames.Users:
                    return MessagesToken.SendLocationsToUsers;
                default:
                    return MessagesToken.SendLocationsToTabControl;
            }
        }

        private ViewModelBase _TabViewModel;
        public ViewModelBase TabViewModel
        {
            get { return this._TabViewModel; }
            set
            {
                // The equality check stops PropertyChanged from being raised when the same view
                // model is assigned again, for instance when a Tabs message names the tab already
                // shown.
                if (this._TabViewModel != value)
                {
                    this._TabViewModel = value;
                    this.RaisePropertyChanged(() => this.TabViewModel);
                }
            }
        }

        /// <summary>
        /// Starts true so tabs can be used before any TabsEnable message arrives.
        /// </summary>
        private bool _TabsEnable = true;
        public bool TabsEnable
        {
            get { return this._TabsEnable; }
            set
            {
                if (this._TabsEnable != value)
                {
                    this._TabsEnable = value;
                    this.RaisePropertyChanged(() => this.TabsEnable);
                }
            }
        }

        private Visibility _VisibilityTabServiceSettings;
        public Visibility VisibilityTabServiceSettings
        {
            get { return this._VisibilityTabServiceSettings; }
            set
            {
                if (this._VisibilityTabServiceSettings != value)
                {
                    this._VisibilityTabServiceSettings = value;
                    this.RaisePropertyChanged(() => this.VisibilityTabServiceSettings);
                }
            }
        }

        private Visibility _TabsVisibilityExceptUsersTab;
        public Visibility TabsVisibilityExceptUsersTab
        {
            get { return this._TabsVisibilityExceptUsersTab; }
            set
            {
                if (this._TabsVisibilityExceptUsersTab != value)
                {
                    this._TabsVisibilityExceptUsersTab = value;
                    this.RaisePropertyChanged(() => this.TabsVisibilityExceptUsersTab);
                }
            }
        }

        /// <summary>
        /// Sets both visibility groups together from one flag. The Messenger handlers for
        /// HideTabs_Service_Setting and HideTabsExceptUsersTab can later change each group on its
        /// own.
        /// </summary>
        private void VisibilityTabsDependencyFullVersion(bool isFullVersion)
        {
            if (isFullVersion)
            {
                this.VisibilityTabServiceSettings  = Visibility.Visible;
                this.TabsVisibilityExceptUsersTab  = Visibility.Visible;
            }
            else
            {
                this.VisibilityTabServiceSettings = Visibility.Collapsed;
                this.TabsVisibilityExceptUsersTab = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Separate from TabsEnable and driven only by FreezeAllTabs, so a view can bind each flag
        /// to a different control; both start true.
        /// </summary>
        private bool _IsEnabledAllTabs = true; 
        public bool IsEnabledAllTabs
        {
            get { return this._IsEnabledAllTabs; }
            set
            {
                if (this._IsEnabledAllTabs != value)
                {
                    this._IsEnabledAllTabs = value;
                    this.RaisePropertyChanged(() => this.IsEnabledAllTabs);
                }
            }
        }

        public TabControlViewModel(IDataService dataService, 
                                   IDialogService dialogService,
                                   INavigationService navigationService, 
                                   ILogger logger)
        {
            this._DataService = dataService;
            this._Logger = logger;
            this._DialogService = dialogService;
            this._NavigationService = navigationService;

            // Handlers are registered before the first tab is shown, so the Messenger handlers can
            // react to messages from that point on.
            RegisterMessenges();

            // A full version opens on the Locations tab with every group visible. Otherwise both
            // groups collapse and the Users tab is shown.
            bool isFullVersion = Settings.Default.FullVersion;

            this.VisibilityTabsDependencyFullVersion(isFullVersion);

            if (isFullVersion)
            {
                this.TabViewModel = this._NavigationService.ShowTab(ViewModelNames.Locations);
            }
            else
            {
                this.TabViewModel = this._NavigationService.ShowTab(ViewModelNames.Users);
            }
        }

        private void RegisterMessenges()
        {
            // Lets other view models switch tabs directly by name. The selection command is not
            // run here, so no location or state messages follow.
            Messenger.Default.Register<ViewModelNames>(this, MessagesToken.Tabs, (vm) =>
            {
                this.TabViewModel = this._NavigationService.ShowTab(vm);
            });

            Messenger.Default.Register<bool>(this, MessagesToken.TabsEnable, (b) =>
            {
                this.TabsEnable = b;
            });

            // Only caches the list; it reaches a tab's view model at the next tab selection, not
            // when it arrives.
            Messenger.Default.Register<IEnumerable<Location>>(this, MessagesToken.SendLocationsToTabControl, (locations) =>
            {
                this._Locations = locations;
            });

            // Like the locations, the activation state is only stored here and is forwarded at the
            // next selection of Service or Devices.
            Messenger.Default.Register<ActivationState>(this, MessagesToken.ActivationStateToTabControl, (act) =>
            {
                this._ActivationState = act;
            });

            Messenger.Default.Register<bool>(this, MessagesToken.IsLocationsChangedToTabControl, (isLocChanged) =>
            {
                this._IsLocationsChanged = isLocChanged;
            });

            // true freezes, so every tab is disabled; false enables them again.
            Messenger.Default.Register<bool>(this, MessagesToken.FreezeAllTabs, (isBlock) =>
            {
                if (isBlock)
                {
                    this.IsEnabledAllTabs = false;
                }
                else
                {
                    this.IsEnabledAllTabs = true;
                }
            });

            // Changes only the service settings group and can undo the setting made from
            // FullVersion in the constructor.
            Messenger.Default.Register<bool>(this, MessagesToken.HideTabs_Service_Setting, (isHide) =>
            {
                if(isHide)
                {
                    this.VisibilityTabServiceSettings = Visibility.Collapsed;
                }
                else
                {
                    this.VisibilityTabServiceSettings = Visibility.Visible;
                }
            });

            // Uses the same hide-means-collapse rule, applied to the group of tabs that excludes
            // Users.
            Messenger.Default.Register<bool>(this, MessagesToken.HideTabsExceptUsersTab, (isHide) =>
            {
                if (isHide)
                {
                    this.TabsVisibilityExceptUsersTab = Visibility.Collapsed;
                }
                else
                {
                    this.TabsVisibilityExceptUsersTab = Visibility.Visible;
                }
            });
        }
    }
}
