/*
 * Stopwatch section, holding only whether to stop on app exit.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsStopwatchDto
    {
        public bool? StopOnAppExit { get; set; } 
    }
}
