/*
 * Downloads a batch of items into a destination folder and checks each file against its xxHash64,
 * using two background workers that each drain their own queue. DownloadItems turns every item
 * into a DownloadTask that shares one linked cancellation source and one completion source for the
 * batch, then queues it for download. The download worker fetches files one at a time and hands
 * each successful one to the hash worker, which completes the batch with true after the last item
 * matches. Any failure completes the batch with false and cancels its remaining tasks. Progress
 * callbacks feed a status object with a running byte count and a speed averaged over up to five
 * slots.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuaveRix.Extensions;
using QuaveRix.Extensions.Async;
using QuaveRix.Models;
using Easy.Logger.Interfaces;
using Standart.Hash.xxHash;

namespace QuaveRix.Services.Impl;

public class DefaultDownloadService : IDownloadService
{
    private readonly IEasyLogger logger;

    /// <summary>
    /// Filled by DownloadItems and drained only by DownloadWorker.
    /// </summary>
    private readonly ConcurrentQueue<DownloadTask> downloadQueue = new();

    /// <summary>
    /// Receives a task only after its file has downloaded; drained only by VerifyHashWorker.
    /// </summary>
    private readonly ConcurrentQueue<DownloadTask> hashCheckQueue = new();
    
    /// <summary>
    /// Each event wakes the worker for its queue; items are always enqueued before Set so a woken
    /// worker finds them.
    /// </summary>
    private readonly AsyncAutoResetEvent downloadEvent = new();
    private readonly AsyncAutoResetEvent hashCheckEvent = new();

    /// <summary>
    /// Every instance starts its own pair of workers; they loop forever, so one shared instance is
    /// expected.
    /// </summary>
    public DefaultDownloadService(ILogService logService)
    {
        logger = logService.GetLogger<DefaultDownloadService>();
        var factory = new TaskFactory();
        factory.StartNew(DownloadWorker, TaskCreationOptions.LongRunning);
        factory.StartNew(VerifyHashWorker, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Rejects the whole batch with false before anything is queued if any item path resolves
    /// outside destination; otherwise the returned task completes when the batch succeeds, fails or
    /// is cancelled.
    /// </summary>
    public Task<bool> DownloadItems(
        SkuItem[] items,
        string destination,
        IDownloadStatusAware statusAware,
        int retriesCount = 0,
        CancellationToken token = default
    )
    {
        foreach (var item in items)
        {
            // For example destination "games" with item path "../other/a.bin" resolves outside
            // "games" and fails the batch; a rooted item path also fails, because Path.Combine
            // then returns the item path unchanged.
            if (!IsInsideFolder(destination, Path.Combine(destination, item.Path)))
            {
                logger.Error($"Item path [{item.Path}] is outside of [{destination}]");
                return Task.FromResult(false);
            }
        }

        // Counters are reset before queueing so a status object reused from an earlier batch
        // starts at zero.
        SetBytesDownloaded(statusAware, 0);
        SetSpeed(statusAware, 0);

        // State below is shared by the callbacks of every task in this batch and guarded by
        // locking the window array: the highest byte total reported, five slots of bytes read per
        // timing period, the current slot, and whether all five slots have been used.
        var bytesReported = 0L;
        var bytesDownloadedWindow = new long[5];
        var bufferIndex = 0;
        var watch = Stopwatch.StartNew();
        var isBufferFilled = false;
        
        // Linked so the caller's token cancels the batch, while a failed item can cancel the rest
        // of the batch without touching the caller's token.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        // One completion source for the whole batch; only the first TrySet call has any effect, so
        // the first outcome wins.
        var taskCompletionSource = new TaskCompletionSource<bool>();

        if (statusAware != null)
        {
            statusAware.CurrentStatus = IDownloadStatusAware.Status.InQueue;
        }
        
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            // Reports add the declared sizes of the files before this one. For example, files of
            // 10 and 20 bytes before it plus 5 bytes read give 35.
            var offset = items.Take(i).Sum(previous => previous.Size);

            // IsFirst and IsLast let the workers move the shared status flags only once per batch.
            var task = new DownloadTask
            {
                Destination = Path.Combine(destination, item.Path),
                Size = item.Size,
                Source = item.Source,
                XxHash = item.XxHash,
                CancellationTokenSource = cts,
                TaskCompletionSource = taskCompletionSource,
                IsLast = i == items.Length - 1,
                IsFirst = i == 0,
                StatusAware = statusAware,
                // Reports of a batch run one at a time, and one that comes late never lowers the
                // count.
                Progress = progressValue =>
                {
                    lock (bytesDownloadedWindow)
                    {
                        bytesReported = Math.Max(bytesReported, offset + progressValue);
                        SetBytesDownloaded(statusAware, bytesReported);
                    }
                },
                IncrementalProgress = bytesRead =>
                {
                    lock (bytesDownloadedWindow)
                    {
                        // The speed is recomputed only when a read arrives and at least a second
                        // has passed since the last rotation. It averages the used slots, the
                        // current one included. For example with slots [100, 200, 0, 0, 0] and
                        // bufferIndex 1, the speed is 300 / (1 + 1) = 150. Once all five slots are
                        // used, the divisor stays 5.
                        if (watch.ElapsedMilliseconds >= 1000)
                        {
                            var downloadSpeed = bytesDownloadedWindow.Sum(b => b);
                            SetSpeed(statusAware, isBufferFilled ? downloadSpeed / bytesDownloadedWindow.Length : downloadSpeed / (bufferIndex + 1));
                            bufferIndex = (bufferIndex + 1) % bytesDownloadedWindow.Length;
                            if (!isBufferFilled && bufferIndex == 0)
                            {
                                isBufferFilled = true;
                            }

                            // The new read starts the next slot and overwrites what that slot held
                            // one full cycle earlier, making the array a ring buffer.
                            bytesDownloadedWindow[bufferIndex] = bytesRead;
                            watch.Restart();
                        }
                        else
                        {
                            bytesDownloadedWindow[bufferIndex] += bytesRead;
                        }
                    }
                }
            };
            EnqueueDownloadTask(task);
        }

        // An empty items array has nothing to fetch and succeeds at once. Status is reset to None
        // whatever the outcome. A cancelled batch rethrows as TaskCanceledException instead of
        // returning false.
        if (items.Length == 0) taskCompletionSource.TrySetResult(true);
        // The continuation runs whether the batch succeeded, failed or was cancelled, so cleanup
        // and the status reset always happen.
        return taskCompletionSource.Task.ContinueWith(task =>
        {
            watch.Stop();
            // Cancelled first, so no task of the finished batch still uses the source once it is
            // disposed.
            cts.Cancel();
            cts.Dispose();
            
            if (statusAware != null)
            {
                statusAware.CurrentStatus = IDownloadStatusAware.Status.None;
            }

            if (task.IsCanceled)
            {
                throw new TaskCanceledException(task);
            }

            // The completion source is only ever given a result or cancelled, so reading Result
            // here does not throw.
            return task.Result;
        });
    }

    /// <summary>
    /// The separator appended to the base path stops a sibling such as "C:\games2\x" from matching
    /// the base "C:\games". An empty folder means the current directory, and the comparison ignores
    /// case.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    private void SetSpeed(IDownloadSpeedAware speedAware, long speed)
    {
        if (speedAware != null)
        {
            speedAware.DownloadSpeedInBytesPerSecond = speed;
        }
    }

    private void SetBytesDownloaded(IDownloadedBytesAware bytesAware, long bytesCount)
    {
        if (bytesAware != null)
        {
            bytesAware.BytesDownloaded = bytesCount;
        }
    }
    
    /// <summary>
    /// The auto-reset event can fold several Set calls into one wake-up, so each wake drains the
    /// whole queue. Tasks from a cancelled or failed batch are dropped; a batch that is not yet
    /// finished ends as cancelled.
    /// </summary>
    private async Task DownloadWorker()
    {
        while (true)
        {
            await downloadEvent.WaitAsync();

            while (downloadQueue.TryDequeue(out var task))
            {
                if (task.CancellationTokenSource.IsCancellationRequested)
                {
                    CancelTask(task);
                    continue;
                }

                try
                {
                    // The first item of a batch moves its status from InQueue to Downloading.
                    if (task is { IsFirst: true, StatusAware: not null })
                    {
                        task.StatusAware.CurrentStatus = task.StatusAware.CurrentStatus.RemoveFlag(IDownloadStatusAware.Status.InQueue);
                        task.StatusAware.CurrentStatus = task.StatusAware.CurrentStatus.SetFlag(IDownloadStatusAware.Status.Downloading);
                    }

                    // Awaited inside the loop, so downloads from all batches run strictly one at a
                    // time in queue order.
                    var success = await Download(task, task.CancellationTokenSource.Token);

                    // FinishTask cancels the batch, so this batch's later tasks are dropped when
                    // they are dequeued.
                    if (!success)
                    {
                        FinishTask(task, false);
                        continue;
                    }

                    // The last item clears Downloading; Verifying may already be set by the hash
                    // worker for an earlier item.
                    if (task is { IsLast: true, StatusAware: not null })
                    {
                        task.StatusAware.CurrentStatus = task.StatusAware.CurrentStatus.RemoveFlag(IDownloadStatusAware.Status.Downloading);
                    }
                    
                    // Verification runs on the other worker, so the next download starts while
                    // this file is being hashed.
                    EnqueueHashCheckTask(task);
                }
                catch (OperationCanceledException)
                {
                    // Only cancellation reaches here, because Download logs and swallows every
                    // other exception.
                    CancelTask(task);
                }
            }
        }
        // ReSharper disable once FunctionNeverReturns
    }

    private void CancelTask(DownloadTask task)
    {
        task.TaskCompletionSource.TrySetCanceled();
    }

    /// <summary>
    /// Returns false on any error except cancellation, which propagates to the worker so the batch
    /// ends as cancelled rather than failed.
    /// </summary>
    private async Task<bool> Download(DownloadTask task, CancellationToken cancellationToken)
    {
        try
        {
            var destination = task.Destination;

            cancellationToken.ThrowIfCancellationRequested();

            var directory = Path.GetDirectoryName(destination) ?? ".";
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Progress<long> runs each callback through the synchronization context current at
            // creation, or on the thread pool if there is none. Callbacks can therefore arrive
            // concurrently or after this method returns, which is why they lock.
            var downloader = new FileDownload(
                task.Source,
                destination,
                10000,
                new Progress<long>(task.Progress),
                new Progress<long>(task.IncrementalProgress)
            );

            cancellationToken.ThrowIfCancellationRequested();

            await downloader.Start(cancellationToken);

            // Checked again after Start returns, so a cancellation requested during the transfer
            // is not reported as a success.
            cancellationToken.ThrowIfCancellationRequested();

            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            logger.Error(e);
        }

        return false;
    }
    
    /// <summary>
    /// Hashes downloaded files in the order they finished downloading. A mismatch or read error
    /// fails the batch, and the batch only succeeds when its last item verifies.
    /// </summary>
    private async Task VerifyHashWorker()
    {
        while (true)
        {
            await hashCheckEvent.WaitAsync();

            while (hashCheckQueue.TryDequeue(out var task))
            {
                if (task.CancellationTokenSource.IsCancellationRequested)
                {
                    CancelTask(task);
                    continue;
                }

                // Verifying is set on the first item and cleared only when the last item verifies.
                if (task is { IsFirst: true, StatusAware: not null })
                {
                    task.StatusAware.CurrentStatus = task.StatusAware.CurrentStatus.SetFlag(IDownloadStatusAware.Status.Verifying);
                }

                // A file that cannot be read fails the batch instead of ending this worker.
                var success = false;
                try
                {
                    success = await Verify(task);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
                
                if (!success)
                {
                    FinishTask(task, false);
                    continue;
                }

                // Earlier items that verify complete nothing; because both queues keep order, the
                // last item verifying means every earlier one passed.
                if (task.IsLast)
                {
                    if (task is { StatusAware: not null })
                    {
                        task.StatusAware.CurrentStatus = task.StatusAware.CurrentStatus.RemoveFlag(IDownloadStatusAware.Status.Verifying);
                    }
                    
                    FinishTask(task, true);
                }
            }
        }
        // ReSharper disable once FunctionNeverReturns
    }

    /// <summary>
    /// Hashes with xxHash64 and seed 0, formats it as 16 uppercase hex digits and compares it
    /// ignoring case. For example a hash of 0x1A becomes "000000000000001A". FileShare.Read lets
    /// other readers open the file meanwhile.
    /// </summary>
    private static async Task<bool> Verify(DownloadTask task)
    {
        using var fs = new FileStream(task.Destination, FileMode.Open, FileAccess.Read, FileShare.Read);
        var hash = await xxHash64.ComputeHashAsync(fs, 8192, 0ul);
        return string.Equals($"{hash:X16}", task.XxHash, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// On failure the batch source is cancelled first, so a running download stops and queued tasks
    /// of the batch are dropped.
    /// </summary>
    private void FinishTask(DownloadTask task, bool success)
    {
        if (!success)
        {
            task.CancellationTokenSource.Cancel();
        }

        task.TaskCompletionSource.TrySetResult(success);
    }

    private void EnqueueDownloadTask(DownloadTask task)
    {
        downloadQueue.Enqueue(task);
        downloadEvent.Set();
    }
    
    private void EnqueueHashCheckTask(DownloadTask task)
    {
        hashCheckQueue.Enqueue(task);
        hashCheckEvent.Set();
    }

    /// <summary>
    /// One per item, carrying the batch-wide shared cancellation source, completion source and
    /// status object along with the per-item data.
    /// </summary>
    private class DownloadTask
    {
        public bool IsLast { get; set; }
        
        public CancellationTokenSource CancellationTokenSource { get; set; }
        
        public string Destination { get; set; }
        
        public long Size { get; set; }
        
        public string Source { get; set; }
        
        public string XxHash { get; set; }
        
        public Action<long> Progress { get; set; }
        
        public Action<long> IncrementalProgress { get; set; }
        
        public TaskCompletionSource<bool> TaskCompletionSource { get; set; }
        
        public bool IsFirst { get; set; }
        
        public IDownloadStatusAware StatusAware { get; set; }
    }
}
