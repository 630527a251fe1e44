using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QuaveRix.Services.Impl;

/// <summary>
/// Streams one URL into one file. A non-success status throws HttpRequestException, a cancel
/// throws OperationCanceledException.
/// </summary>
public class FileDownload
{
    private static readonly HttpClient Client = new();

    private readonly string url;
    private readonly string destination;
    private readonly int bufferSize;
    private readonly IProgress<long> progress;
    private readonly IProgress<long> incrementalProgress;

    /// <param name="progress">Bytes of this file written so far, after each read.</param>
    /// <param name="incrementalProgress">Bytes of each read.</param>
    public FileDownload(string url, string destination, int bufferSize, IProgress<long> progress, IProgress<long> incrementalProgress)
    {
        this.url = url;
        this.destination = destination;
        this.bufferSize = bufferSize;
        this.progress = progress;
        this.incrementalProgress = incrementalProgress;
    }

    public async Task Start(CancellationToken token)
    {
        // Headers only, so the body is read piece by piece instead of buffered whole.
        using var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
        response.EnsureSuccessStatusCode();

        using var source = await response.Content.ReadAsStreamAsync();
        using var target = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true);
        var buffer = new byte[bufferSize];
        long total = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
        {
            token.ThrowIfCancellationRequested();
            await target.WriteAsync(buffer, 0, read, token);
            total += read;
            progress?.Report(total);
            incrementalProgress?.Report(read);
        }
    }
}
