/*
 * Downloads the files of an update described by a SkuInfo and reports progress to its view. The
 * SkuInfo must come through the initialization context. Once initialized, the view model points
 * every item at one temp file path, totals their sizes, and passes itself to the download service
 * to receive status, byte-count and speed updates. Property setters also raise change notices for
 * the formatted strings that depend on them. When the download ends, it stores success and the
 * file path in Result, then closes itself.
 */
using System;
using System.IO;
using System.Linq;
using QuaveRix.Extensions;
using QuaveRix.Models;
using QuaveRix.Services;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.UpdateDownload;

public class UpdateDownloadViewModel : CloseableViewModel, IHasResultViewModel<(bool Result, string Path)>, IDownloadStatusAware, IDownloadedBytesAware, IDownloadSpeedAware
{
	private readonly IMessagePresenterEx messagePresenter;

	private readonly IDownloadService downloadService;

	private readonly ILocalizationManager localizationManager;

	/// <summary>
	/// Context key for the SkuInfo that OnInitializing requires.
	/// </summary>
	public static DataConstant<SkuInfo> SkuInfoData = DataConstant.Create<SkuInfo>(typeof(UpdateDownloadViewModel), "SkuInfoData", true);

	/// <summary>
	/// Set in OnInitializing and read in OnInitialized, which relies on it being non-null.
	/// </summary>
	private SkuInfo VersionInfo { get; set; } = null;

	public (bool Result, string Path) Result { get; private set; }

	public long DownloadSpeedInBytesPerSecond
	{
		get
		{
			return downloadSpeedInBytesPerSecond;
		}
		set
		{
			if (value != downloadSpeedInBytesPerSecond)
			{
				downloadSpeedInBytesPerSecond = value;
				OnPropertyChanged("DownloadSpeedInBytesPerSecond");
				// DownloadSpeedString is computed from this value, so its binding must be told to
				// refresh as well.
				OnPropertyChanged("DownloadSpeedString");
			}
		}
	}

	public long BytesDownloaded
	{
		get
		{
			return bytesDownloaded;
		}
		set
		{
			if (value != bytesDownloaded)
			{
				bytesDownloaded = value;
				OnPropertyChanged("BytesDownloaded");
				// DownloadedBytesString combines this count with TotalSize, so both setters
				// re-raise it.
				OnPropertyChanged("DownloadedBytesString");
			}
		}
	}

	public long TotalSize
	{
		get
		{
			return totalSize;
		}
		private set
		{
			if (value != totalSize)
			{
				totalSize = value;
				OnPropertyChanged("TotalSize");
				OnPropertyChanged("DownloadedBytesString");
			}
		}
	}

	/// <summary>
	/// Formats the speed with BytesToKindString, then appends "/" and the localized word for
	/// seconds.
	/// </summary>
	public string DownloadSpeedString => ((ulong)DownloadSpeedInBytesPerSecond).BytesToKindString(localizationManager) + "/" + localizationManager.GetString("Seconds");

	public string DownloadedBytesString => ((ulong)BytesDownloaded).BytesToKindString(localizationManager) + " / " + ((ulong)TotalSize).BytesToKindString(localizationManager);

	public IDownloadStatusAware.Status CurrentStatus
	{
		get
		{
			return currentStatus;
		}
		set
		{
			if (value != currentStatus)
			{
				currentStatus = value;
				OnPropertyChanged("CurrentStatus");
				OnPropertyChanged("StatusString");
			}
		}
	}

	public string StatusString
	{
		get
		{
			// Flags are tested in a fixed order and the first match wins, so a status with both
			// Downloading and Failed reads as StatusDownloading.
			if (currentStatus.HasFlag(IDownloadStatusAware.Status.Downloading))
			{
				return localizationManager.GetString("StatusDownloading");
			}
			if (currentStatus.HasFlag(IDownloadStatusAware.Status.Verifying))
			{
				return localizationManager.GetString("StatusVerifying");
			}
			if (currentStatus.HasFlag(IDownloadStatusAware.Status.Failed))
			{
				return localizationManager.GetString("StatusFailed");
			}
			if (currentStatus.HasFlag(IDownloadStatusAware.Status.InQueue))
			{
				return localizationManager.GetString("StatusInQueue");
			}
			// Returns an empty string when none of the four flags is set.
			return "";
		}
	}

	private long downloadSpeedInBytesPerSecond;

	private long bytesDownloaded;

	private long totalSize;

	private IDownloadStatusAware.Status currentStatus;

	public UpdateDownloadViewModel(IMessagePresenterEx messagePresenter, IDownloadService downloadService, ILocalizationManager localizationManager)
	{
		this.messagePresenter = messagePresenter;
		this.downloadService = downloadService;
		this.localizationManager = localizationManager;
	}

	protected override void OnInitializing(IDataContext context)
	{
		base.OnInitializing(context);
		// A missing SkuInfo throws here, before OnInitialized would dereference VersionInfo.
		if (!context.TryGetData<SkuInfo>(SkuInfoData, out var value))
		{
			throw new ArgumentException("You must provide VersionInfo to UpdateDownloadViewModel");
		}
		VersionInfo = value;
	}

	protected override async void OnInitialized()
	{
		base.OnInitialized();
		// Path.GetTempFileName creates an empty file in the temp folder and returns its full path,
		// and the next line assigns that same path to every item.
		string tempFilePath = Path.GetTempFileName();
		VersionInfo.Items.ForEach(item => item.Path = tempFilePath);
		// Sets TotalSize once, up front. For items of 100 and 250 bytes it is 350, and the
		// download reports BytesDownloaded against it.
		TotalSize = VersionInfo.Items.Sum(item => item.Size);
		try
		{
			// The view model itself receives progress through its download-aware interfaces, and
			// the dispose token cancels the download when the view model is disposed.
			bool result = await downloadService.DownloadItems(VersionInfo.Items, Path.GetTempPath(), this, 0, base.DisposeCancellationToken);
			if (!result)
			{
				await messagePresenter.ShowAsync(this, localizationManager.GetString("FailedToDownloadUpdate"), localizationManager.GetString("Error"), MessageButton.Ok, MessageImage.Error);
			}
			// On success Result holds true and the temp file path. On failure it holds false and
			// an empty string, set after the error message has been shown.
			Result = (result, result ? tempFilePath : string.Empty);
		}
		catch (Exception e)
		{
			// Exceptions are only written to the console, so Result keeps its default of false and
			// a null path, and the view still closes below.
			Console.WriteLine(e);
		}
		// Runs after success, failure and exceptions alike, so the view always closes once the
		// download attempt ends.
		await this.CloseAsync();
	}
}
