using System.Collections.Concurrent;
using System.Threading.Channels;

namespace Oblatix.CyveTor.Server.ClientEvents;

/// <summary>
/// Passes named events to the open event streams of a user (see ClientEventsController).
/// </summary>
public class ClientEventSender
{
    private readonly ConcurrentDictionary<Channel<string>, int> _userIdsByStream = new();

    public void SendAndForget(int userId, string eventName)
    {
        foreach (var (stream, streamUserId) in _userIdsByStream)
            if (streamUserId == userId)
                stream.Writer.TryWrite(eventName);
    }

    /// <summary>
    /// The user's events from now on, until the token is cancelled.
    /// </summary>
    public ChannelReader<string> Subscribe(int userId, CancellationToken cancellationToken)
    {
        var stream = Channel.CreateUnbounded<string>();
        _userIdsByStream[stream] = userId;
        cancellationToken.Register(() => _userIdsByStream.TryRemove(stream, out _));
        return stream.Reader;
    }
}
