/*
 * Plugs a file logger into Microsoft.Extensions.Logging. The provider makes one logger per
 * category, and all of them write through the same FileLoggerWriter.
 */
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Shared.Logging;

public static class FileLoggerExtensions
{
    public static ILoggingBuilder AddFileLogger(this ILoggingBuilder builder, FileLoggerWriter writer)
        => builder.AddProvider(new FileLoggerProvider(writer));

    private sealed class FileLoggerProvider(FileLoggerWriter writer) : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new FileLogger(writer, categoryName);

        /// <summary>
        /// Does nothing, so the writer's lifetime stays with whoever created it.
        /// </summary>
        public void Dispose() { }
    }

    private sealed class FileLogger(FileLoggerWriter writer, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Trace and Debug are dropped; Information and every higher level pass.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;
            // Each entry holds the UTC round-trip time, level, category and message, followed by
            // the exception on a new line when there is one.
            writer.Write($"{DateTime.UtcNow:O} [{logLevel}] {category}: {formatter(state, exception)}{(exception is null ? "" : Environment.NewLine + exception)}");
        }
    }
}
