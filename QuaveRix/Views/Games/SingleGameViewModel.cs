/*
 * Shows one owned game, which it takes from the required GameInfo data constant during
 * initialization. It offers commands to open the game's links and to start the game.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using QuaveRix.Models;
using QuaveRix.Services;
using MugenMvvmToolkit;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.Games
{
	public class SingleGameViewModel : ViewModelBase
	{
		public static DataConstant<OwnedGameInfo> GameInfo = DataConstant.Create<OwnedGameInfo>(() => GameInfo, true);

		public SingleGameViewModel()
		{
			OpenLinkCommand = new RelayCommand<string?>(OpenLink);
			RunGameCommand = new RelayCommand(RunGame);
		}

		private void RunGame()
		{
			Process.Start(new ProcessStartInfo(@"C:\work\trm\game.bat")
			{
				UseShellExecute = true,
				WorkingDirectory = @"C:\work\trm\",
				CreateNoWindow = true
			});
			// After the process starts, the view is looked up in this view model's metadata. When
			// that view is a WPF element, its containing window is minimized.
			if (Settings.Metadata.TryGetData(ViewModelConstants.View, out object view) && view is DependencyObject d)
			{
				SystemCommands.MinimizeWindow(Window.GetWindow(d));
			}
		}

		private void OpenLink(string? url)
		{
			// Null urls are ignored. UseShellExecute makes the shell open the url with its default
			// handler.
			if (url != null)
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}

		protected override void OnInitializing(IDataContext context)
		{
			base.OnInitializing(context);
			// Initialization throws without GameInfo, so Game is set on every successfully
			// initialized instance.
			if (context.TryGetData(GameInfo, out OwnedGameInfo game))
			{
				Game = game;
			}
			else
			{
				throw new ArgumentNullException("You must provide SingleGameViewModel.GameInfo constant");
			}
		}

		public OwnedGameInfo Game { get; private set; }

		public ICommand OpenLinkCommand { get; }

		public ICommand RunGameCommand { get; }
	}
}
