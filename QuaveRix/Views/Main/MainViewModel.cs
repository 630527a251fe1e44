/*
 * Hosts the main screen's tabs. After initialization, a thread-pool task loads the user's owned
 * games, then creates a store view model and a games view model given those games, and shows the
 * one matching SelectedTab. CurrentView follows SelectedTab through UpdateView. UpdateView leaves
 * the view unchanged until the tab's view model exists, so a tab picked during loading appears
 * when loading ends.
 */
using QuaveRix.Services;
using QuaveRix.Views.Games;
using QuaveRix.Views.Store;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using QuaveRix.Models;
using MugenMvvmToolkit;

namespace QuaveRix.Views.Main
{
    public class MainViewModel : CloseableViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IDistributionService distributionService;
        private readonly IMessagePresenterEx messagePresenter;
        private readonly ILocalizationManager localizationManager;
        private ExistTabs selectedTab;
        private IViewModel currentView;
        // Filled on the thread pool while the selected tab is read on the UI thread.
        private ConcurrentDictionary<ExistTabs, IViewModel> tabs = new ConcurrentDictionary<ExistTabs, IViewModel>();

        public MainViewModel(IAuthenticationService authenticationService, IDistributionService distributionService,
                             IMessagePresenterEx messagePresenter, ILocalizationManager localizationManager)
        {
            this.authenticationService = authenticationService;
            this.distributionService = distributionService;
            this.messagePresenter = messagePresenter;
            this.localizationManager = localizationManager;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            Task.Run(async () =>
            {
                using (BeginBusy())
                {
                    OwnedGameInfo[] games = null;
                    try
                    {
                        // If this throws, games stays null and the games view model receives null.
                        games = await authenticationService.GetOwnedGames();
                    }
                    catch (Exception)
                    {
                        // The tabs still open, with no owned games, after the error is shown.
                        await messagePresenter.ShowAsync(
                            localizationManager.GetString("FailedToGetOwnedGames"),
                            localizationManager.GetString("Error"),
                            MessageButton.Ok,
                            MessageImage.Error);
                    }
                    // Both tabs are created whether or not loading the games succeeded.
                    tabs[ExistTabs.Store] = GetViewModel<StoreViewModel>();
                    tabs[ExistTabs.MyGames] = GetViewModel<GamesViewModel>(ObservationMode.None, GamesViewModel.OwnedGames.ToValue(games));
                    UpdateView();
                }
            });
        }
        
        public ExistTabs SelectedTab
        {
            get => selectedTab;
            set
            {
                if (value != selectedTab)
                {
                    selectedTab = value;
                    OnPropertyChanged(nameof(SelectedTab));
                    UpdateView();
                }

                // This runs on every set, even when the value is unchanged, so reselecting the
                // games tab resets it.
                if (CurrentView is GamesViewModel gamesViewModel)
                    gamesViewModel.Reset();
            }
        }

        private void UpdateView()
        {
            // Before loading finishes there is no entry, and CurrentView keeps its old value.
            if (tabs.TryGetValue(SelectedTab, out var vm))
                CurrentView = vm;
        }

        public IViewModel CurrentView
        {
            get => currentView;
            set
            {
                // Object.Equals also handles null on either side.
                if (Equals(value, currentView))
                    return;
                currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }
    }
}
