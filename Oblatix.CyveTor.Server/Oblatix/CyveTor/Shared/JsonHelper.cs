using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Time.Json;

namespace Oblatix.CyveTor.Shared;

public static class JsonHelper
{
    /// <summary>
    /// The time as the pages read it: "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public static string ToJsonDateTime(DateTimeSeconds time) => DateTimeSecondsJson.Serialize(time);
}
