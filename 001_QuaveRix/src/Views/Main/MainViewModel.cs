using QuaveRix.Services;
using QuaveRix.Views.Games;
using QuaveRix.Views.Store;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaveRix.Models;
using MugenMvvmToolkit;

namespace QuaveRix.Views.Main
{
    /// <summary>
    /// Main window. It keeps one view model per tab and shows the one matching SelectedTab.
    /// </summary>
    public class MainViewModel : CloseableViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IDistributionService distributionService;
        private ExistTabs selectedTab;
        private IViewModel currentView;
        private Dictionary<ExistTabs, IViewModel> tabs = new Dictionary<ExistTabs, IViewModel>();

        public MainViewModel(IAuthenticationService authenticationService, IDistributionService distributionService)
        {
            this.authenticationService = authenticationService;
            this.distributionService = distributionService;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Loading runs off the calling thread. Until owned games arrive, no tab exists and
            // CurrentView stays null.
            Task.Run(async () =>
            {
                using (var busyToken = BeginBusy())
                {
                    var games = await authenticationService.GetOwnedGames();
                    tabs[ExistTabs.Store] = GetViewModel<StoreViewModel>();
                    // The my-games tab receives the owned games when it is created.
                    tabs[ExistTabs.MyGames] = GetViewModel<GamesViewModel>(ObservationMode.None, GamesViewModel.OwnedGames.ToValue(games));
                    // Shows whichever tab was selected while loading was still running.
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

                // This runs even when the same tab is chosen again, so reselecting my games resets
                // it.
                if (CurrentView is GamesViewModel gamesViewModel)
                    gamesViewModel.Reset();
            }
        }

        private void UpdateView()
        {
            // Before loading finishes there is no entry, and the current view is left unchanged.
            if (tabs.TryGetValue(SelectedTab, out var vm))
                CurrentView = vm;
        }

        public IViewModel CurrentView
        {
            get => currentView;
            set
            {
                if (Equals(value, currentView))
                    return;
                currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }
    }
}
