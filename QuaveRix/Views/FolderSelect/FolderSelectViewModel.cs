/*
 * Lets the user choose an install folder, either by typing it or by picking one in a folder
 * browser. The starting value comes from the store service, or from a default when nothing is
 * stored. InstallLocation is the state that both commands read and write, and its change
 * notification keeps the bound view in step. The Ok command turns the text into a full path,
 * exposes it as Result, saves it back to the store and then closes. An invalid path shows a
 * localized error instead and leaves the view model open.
 */
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using QuaveRix.Services;
using JetBrains.Annotations;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.FolderSelect
{
	public class FolderSelectViewModel : CloseableViewModel, IHasDisplayName, IHasResultViewModel<string>
	{
		private readonly ILocalizationManager localizationManager;
		private readonly IStoreService storeService;
		private readonly IMessagePresenterEx messagePresenter;
		private string installLocation;

		public string DisplayName { get; }

		public FolderSelectViewModel([NotNull] ILocalizationManager localizationManager, [NotNull] IStoreService storeService, [NotNull] IMessagePresenterEx messagePresenter)
		{
			this.localizationManager = localizationManager;
			this.storeService = storeService;
			this.messagePresenter = messagePresenter;
			this.DisplayName = this.localizationManager.GetString("SelectInstallLocation");
			this.BrowseFolderCommand = new AsyncRelayCommand(this.BrowseFolder);
			this.OkCommand = new AsyncRelayCommand(this.Ok);

			var value = storeService.GetValue(StoreKeys.InstallLocation);
			// With nothing stored, defaults to Games\Brivaria on the profile's drive root, e.g.
			// C:\Games\Brivaria when the profile is on C:.
			this.InstallLocation = value ?? Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "Games", "Brivaria");
		}

		private Task Ok()
		{
			try
			{
				// GetFullPath resolves relative input against the process's current directory, so
				// typing Games\Brivaria yields a rooted path under it. Malformed input can throw
				// one of the exceptions filtered below.
				var fullPath = Path.GetFullPath(InstallLocation);
				this.Result = fullPath;
				storeService.SetValue(StoreKeys.InstallLocation, fullPath);
			}
			catch (Exception exception) when (exception is ArgumentException ||
			                                  exception is SecurityException ||
			                                  exception is NotSupportedException ||
			                                  exception is PathTooLongException)
			{
				this.messagePresenter.ShowAsync(this.localizationManager.GetString("PathIsInvalid"), this.localizationManager.GetString("Error"), MessageButton.Ok, MessageImage.Error);
				// The view model is not closed, so the user can correct the path. Result is not
				// assigned by this attempt because GetFullPath threw before that line.
				return Task.CompletedTask;
			}
			return this.CloseAsync();
		}

		private Task BrowseFolder()
		{
			using FolderBrowserDialog dialog = new FolderBrowserDialog();
			// Seeds the dialog with the current path so it opens at that folder.
			dialog.SelectedPath = InstallLocation;
			dialog.ShowNewFolderButton = true;
			DialogResult result = dialog.ShowDialog();
			// Cancelling the dialog leaves InstallLocation unchanged.
			if (result == DialogResult.OK)
			{
				// Appends a Brivaria folder with a trailing separator, e.g. choosing D:\Apps gives
				// D:\Apps\Brivaria\.
				this.InstallLocation = Path.Combine(dialog.SelectedPath, "Brivaria" + '\\');
			}

			// ShowDialog is modal and blocks, so the work is already finished when the completed
			// task is returned to the AsyncRelayCommand.
			return Task.CompletedTask;
		}

		public string InstallLocation
		{
			get => this.installLocation;
			set
			{
				// An equal value raises no PropertyChanged, so bindings are notified only on a
				// real change.
				if (value == this.installLocation)
					return;
				this.installLocation = value;
				OnPropertyChanged();
			}
		}

		public ICommand BrowseFolderCommand { get; }

		public ICommand OkCommand { get; }
		/// <summary>
		/// Null until Ok succeeds; it is the value reported through
		/// IHasResultViewModel&lt;string&gt;.
		/// </summary>
		public string? Result { get; private set; }
	}
}
