/*
 * Streams an async sequence as newline-delimited JSON. Each item is serialized without
 * indentation, followed by a newline byte, and flushed so a reader gets it before the next item is
 * produced.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.Ui;

public static class AsyncEnumerableUiRequestExtensions
{
    private static readonly byte[] NewLine = "\n"u8.ToArray();


    public static async Task WriteToNdJsonStreamAsync<T>(this IAsyncEnumerable<T> items, Stream stream, CancellationToken cancellationToken = default)
    {
        await foreach (var item in items.WithCancellation(cancellationToken))
        {
            // CancellationToken.None keeps an item from being cut off mid-object. Cancellation is
            // checked between items and during the write and flush.
            await JsonSerializer.SerializeAsync(stream, item, typeof(T), UiRequestJsonOptions.DefaultNotIndented, CancellationToken.None);
            await stream.WriteAsync(NewLine, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }
    }
}
