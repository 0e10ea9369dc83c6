namespace Oblatix.CyveTor.Shared.Time.Json;

public static class DateTimeSecondsJson
{
    /// <summary>
    /// The JSON text of the time, "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public static string Serialize(DateTimeSeconds dateTime) => dateTime.ToString("s");
}
