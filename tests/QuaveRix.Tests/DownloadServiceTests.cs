using System.Net;
using System.Net.Sockets;
using QuaveRix.Models;
using QuaveRix.Services;
using Xunit;
using Status = QuaveRix.Services.IDownloadStatusAware.Status;

namespace QuaveRix.Tests
{
    public class DownloadServiceTests : IDisposable
    {
        private readonly TestEnvironment env = new TestEnvironment();
        private readonly IDownloadService service;
        private readonly string folder;

        public DownloadServiceTests()
        {
            service = env.Get<IDownloadService>();
            folder = Path.Combine(env.Content, "out", "game");
            Directory.CreateDirectory(Path.Combine(env.Content, "launcher", "sub"));
            File.WriteAllText(Path.Combine(env.Content, "launcher", "a.txt"), "first");
            File.WriteAllText(Path.Combine(env.Content, "launcher", "sub", "b.txt"), "second");
        }

        public void Dispose() => env.Dispose();

        // The server's list of the files under <content>/launcher.
        private async Task<SkuItem[]> Items() => (await env.Get<IUpdateChecker>().GetLatestVersionInfo()).Items;

        private class Sink : IDownloadStatusAware
        {
            public readonly List<Status> Statuses = new List<Status>();
            public Action<Status> OnStatus = _ => { };
            // A report of this count lands late, as on a busy screen.
            public long Slow = -1;
            public readonly TaskCompletionSource<bool> SlowLanded = new TaskCompletionSource<bool>();
            private Status status;
            private long bytes;

            public Status CurrentStatus
            {
                get => status;
                set
                {
                    status = value;
                    lock (Statuses)
                        Statuses.Add(value);
                    OnStatus(value);
                }
            }

            public long BytesDownloaded
            {
                get => bytes;
                set
                {
                    if (value != Slow)
                    {
                        bytes = value;
                        return;
                    }
                    Thread.Sleep(300);
                    bytes = value;
                    SlowLanded.TrySetResult(true);
                }
            }

            public long DownloadSpeedInBytesPerSecond { get; set; }
        }

        [Fact]
        public async Task DownloadsReportBytesAndStatus()
        {
            var items = await Items();
            // The first file's report lands after the second's, and must not lower the count.
            var sink = new Sink { Slow = items[0].Size };
            Assert.True(await Wait.Within(service.DownloadItems(items, folder, sink)));
            Assert.Equal("first", File.ReadAllText(Path.Combine(folder, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
            Assert.Equal(Status.InQueue, sink.Statuses[0]);
            Assert.Contains(sink.Statuses, s => s.HasFlag(Status.Downloading));
            Assert.Contains(sink.Statuses, s => s.HasFlag(Status.Verifying));
            Assert.Equal(Status.None, sink.CurrentStatus);
            await Wait.Within(sink.SlowLanded.Task);
            await Wait.Until(() => sink.BytesDownloaded == 11);
        }

        [Fact]
        public async Task FailedCheckFailsBatchAndLaterBatchesRun()
        {
            var items = await Items();
            items[0].XxHash = "0000000000000000";
            var sink = new Sink();
            Assert.False(await Wait.Within(service.DownloadItems(items, folder, sink)));
            Assert.Equal(Status.None, sink.CurrentStatus);

            // A file that is gone when its check begins fails the batch, and the checks go on.
            items = await Items();
            sink = new Sink();
            sink.OnStatus = status =>
            {
                if (status.HasFlag(Status.Verifying))
                    File.Delete(Path.Combine(folder, items[0].Path));
            };
            Assert.False(await Wait.Within(service.DownloadItems(items, folder, sink)));
            Assert.True(await Wait.Within(service.DownloadItems(items, folder, null)));
        }

        [Fact]
        public async Task PathOutsideFolderIsRefusedBeforeWriting()
        {
            var items = await Items();
            items[1].Path = "../outside.txt";
            var sink = new Sink();
            Assert.False(await Wait.Within(service.DownloadItems(items, folder, sink)));
            Assert.False(Directory.Exists(Path.GetDirectoryName(folder)));
            Assert.Empty(sink.Statuses);
        }

        [Fact]
        public async Task CancellationStopsRunningAndQueuedBatches()
        {
            // A server that takes the connection and never answers keeps the first batch running.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var items = await Items();
                var stalled = new SkuItem { Path = "stalled.bin", Size = 1, Source = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/stalled.bin" };
                var running = new CancellationTokenSource();
                var queued = new CancellationTokenSource();
                var first = service.DownloadItems(new[] { stalled, items[0] }, folder, null, 0, running.Token);
                using var connection = await Wait.Within(listener.AcceptTcpClientAsync());
                var second = service.DownloadItems(items, Path.Combine(env.Content, "second"), null, 0, queued.Token);
                queued.Cancel();
                running.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Wait.Within(first));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Wait.Within(second));
                Assert.False(File.Exists(Path.Combine(folder, "a.txt")));
                Assert.False(Directory.Exists(Path.Combine(env.Content, "second")));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
