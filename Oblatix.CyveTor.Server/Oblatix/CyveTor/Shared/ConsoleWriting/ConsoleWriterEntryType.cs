/*
 * Four entry kinds, ordered Info to Error; Info is the zero default.
 */
namespace Oblatix.CyveTor.Shared.ConsoleWriting;

public enum ConsoleWriterEntryType
{
    Info,
    Success,
    Warning,
    Error,
}
