using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Asana.DataAccess.Models;

/// <summary>
/// A page of an Asana list; NextPage is null on the last one.
/// </summary>
public record GetDataResponse<T>(T[] Data, [property: JsonPropertyName("next_page")] GetDataResponse<T>.Page? NextPage)
{
    public record Page(string Uri);
}
