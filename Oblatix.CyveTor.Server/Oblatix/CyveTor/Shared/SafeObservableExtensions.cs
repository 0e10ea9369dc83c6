using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared;

public static class SafeObservableExtensions
{
    /// <summary>
    /// A failing handler is logged and does not reach the code that published the value.
    /// </summary>
    public static IDisposable SafeSubscribe<T>(this IObservable<T> source, Action<T> onNext)
        => source.Subscribe(value =>
        {
            try
            {
                onNext(value);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        });
}
