/*
 * Hosts a multi-view container of game screens, whose first screen lists the owned games passed in
 * at creation. OnInitializing turns each OwnedGameInfo from the OwnedGames data constant into an
 * OwnedGameViewModel and wraps them in an OwnedGamesViewModel. OnInitialized then adds that list
 * as the first item and selects it, so it relies on OnInitializing having built it. The
 * constructor registers a DynamicMultiViewModelPresenter for this container, which lets
 * ShowSingleGame present a SingleGameViewModel flagged with RespectMultiView through it. Reset
 * closes any other selected screen and returns to the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaveRix.Extensions;
using QuaveRix.Models;
using QuaveRix.Services;
using JetBrains.Annotations;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Collections;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.Games
{
	public class GamesViewModel : MultiViewModel<ViewModelBase>
	{
		private OwnedGamesViewModel initialViewModel;

		public static DataConstant<OwnedGameInfo[]> OwnedGames = DataConstant.Create<OwnedGameInfo[]>(typeof(GamesViewModel), nameof(OwnedGames), false);

		public GamesViewModel(IViewModelPresenter viewModelPresenter)
		{
			viewModelPresenter.DynamicPresenters.Add(new MugenMvvmToolkit.Infrastructure.Presenters.DynamicMultiViewModelPresenter(this, null));
			ShowSingleGameCommand = new AsyncRelayCommand<OwnedGameInfo>(ShowSingleGame);
		}

		protected override void OnInitializing(IDataContext context)
		{
			base.OnInitializing(context);
			var items = new List<OwnedGameViewModel>();
			// A missing constant or a null array both lead to an empty list rather than an error.
			// For example, no data yields an OwnedGamesViewModel with zero games.
			if (context.TryGetData(OwnedGames, out OwnedGameInfo[]? games) && games != null)
			{
				foreach (var game in games)
				{
					// Each game is handed over through OwnedGameViewModel.GameInfo; that view
					// model's OnInitializing throws if the constant is absent.
					items.Add(GetViewModel<OwnedGameViewModel>(null, OwnedGameViewModel.GameInfo.ToValue(game)));
				}
			}

			initialViewModel = GetViewModel<OwnedGamesViewModel>(null, OwnedGamesViewModel.OwnedGames.ToValue(items.ToArray()));
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			ItemsSource.Add(initialViewModel);
			SelectedItem = initialViewModel;
		}

		private async Task ShowSingleGame(OwnedGameInfo game)
		{
			// The using block disposes the single-game view model once the awaited ShowAsync
			// finishes.
			using (var viewModel = GetViewModel<SingleGameViewModel>(null, SingleGameViewModel.GameInfo.ToValue(game)))
			{
				await viewModel.ShowAsync(NavigationConstants.RespectMultiView.ToValue(true));
			}
		}

		public void Reset()
		{
			// The list screen itself is never closed here; only a different selected screen, such
			// as a single game, is closed before the list is reselected.
			if (SelectedItem != initialViewModel)
				SelectedItem.CloseAsync();
			SelectedItem = initialViewModel;
		}

		public ICommand ShowSingleGameCommand { get; set; }
	}

	public class OwnedGamesViewModel : ViewModelBase
	{
		public static DataConstant<OwnedGameViewModel[]> OwnedGames = DataConstant.Create(() => OwnedGames, false);
		public SynchronizedNotifiableCollection<OwnedGameViewModel> Games { get; } = new SynchronizedNotifiableCollection<OwnedGameViewModel>();

		protected override void OnInitializing(IDataContext context)
		{
			base.OnInitializing(context);
			if (context.TryGetData(OwnedGames, out OwnedGameViewModel[]? games) && games != null)
			{
				Games.AddRange(games);
			}
		}
	}

	public class OwnedGameViewModel: ViewModelBase
	{
		public static DataConstant<OwnedGameInfo> GameInfo = DataConstant.Create<OwnedGameInfo>(() => GameInfo, true);
		private readonly ILocalizationManager localizationManager;

		public OwnedGameViewModel(ILocalizationManager localizationManager)
		{
			this.localizationManager = localizationManager;
		}

		[NotNull]
		public OwnedGameInfo Game { get; private set; }

		public string StoreUrl { get; set; }

		public string ForumUrl { get; set; }

		public string Title { get; set; }

		public string ImageUrl { get; set; }

		public string Genre { get; set; }

		protected override void OnInitializing(IDataContext context)
		{
			base.OnInitializing(context);
			// GameInfo is required, because the else branch throws. That is why Game, marked
			// NotNull, is always set once initialization succeeds.
			if (context.TryGetData(GameInfo, out OwnedGameInfo game))
			{
				this.ImageUrl = game.ImageUrl;
				// The Genre enum value is mapped to a resource key and then localized for display.
				this.Genre = this.localizationManager.GetString(game.Genre.EnumToResourceKey());
				this.Title = game.Title;
				this.ForumUrl = game.ForumUrl;
				this.StoreUrl = game.StoreUrl;
				this.Game = game;
			}
			else
			{
				throw new ArgumentNullException("you must provide OwnedGameViewModel.GameInfo constant");
			}
		}
	}
}
