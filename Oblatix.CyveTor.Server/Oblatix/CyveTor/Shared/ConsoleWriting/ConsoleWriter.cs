/*
 * Writes console lines in a colour picked by entry kind, then restores the previous colour. Info
 * and Error are shorthands for Write.
 */
namespace Oblatix.CyveTor.Shared.ConsoleWriting;

/// <summary>
/// Writes console lines coloured by their kind; errors go to the error stream.
/// </summary>
public static class ConsoleWriter
{
    private static readonly object Sync = new();

    public static void Info(string entry) => Write(ConsoleWriterEntryType.Info, entry);

    public static void Error(string entry) => Write(ConsoleWriterEntryType.Error, entry);

    public static void Write(ConsoleWriterEntryType entryType, string entry)
    {
        // The lock stops the colour change, the write and the reset of concurrent callers from
        // interleaving.
        lock (Sync)
        {
            var color = Console.ForegroundColor;
            // Info, and any kind without its own arm, keeps the current colour.
            Console.ForegroundColor = entryType switch
            {
                ConsoleWriterEntryType.Success => ConsoleColor.Green,
                ConsoleWriterEntryType.Warning => ConsoleColor.Yellow,
                ConsoleWriterEntryType.Error => ConsoleColor.Red,
                _ => color,
            };
            (entryType == ConsoleWriterEntryType.Error ? Console.Error : Console.Out).WriteLine(entry);
            Console.ForegroundColor = color;
        }
    }
}
