namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// Appends log lines to one file a day in the log folder; shared by the loggers of every host.
/// </summary>
public sealed class FileLoggerWriter
{
    private readonly string _directory;
    private readonly object _sync = new();

    public FileLoggerWriter(string directory)
    {
        _directory = directory;
    }

    public void Write(string line)
    {
        lock (_sync)
        {
            Directory.CreateDirectory(_directory);
            File.AppendAllText(Path.Combine(_directory, $"CyraRel-{DateTime.UtcNow:yyyyMMdd}.log"), line + Environment.NewLine);
        }
    }
}
