/*
 * The phases of the hosted services' startup, written to JSON as their names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Oblatix.CyveTor.Server.Hosting;

[JsonConverter(typeof(StringEnumConverter))]
public enum StartupServicesState
{
    Starting,
    Started,
    Failed,
    Stopped,
}
