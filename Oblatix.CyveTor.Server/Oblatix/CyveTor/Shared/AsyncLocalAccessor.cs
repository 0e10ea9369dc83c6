using System.Reactive.Disposables;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A value that flows with the async calls; a scope sets it and puts the previous value back when
/// disposed. Without a scope the default factory gives the value.
/// </summary>
public class AsyncLocalAccessor<T>(Func<T> defaultFactory)
{
    private readonly AsyncLocal<Tuple<T>?> _current = new();

    public T Value => _current.Value is { } current ? current.Item1 : defaultFactory();

    public IDisposable CreateScope(T value)
    {
        var previous = _current.Value;
        _current.Value = Tuple.Create(value);
        return Disposable.Create(() => _current.Value = previous);
    }
}
