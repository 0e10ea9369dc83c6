using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Search.UiRequests;

/// <summary>
/// One row of the search results, written with its kind as "$type".
/// </summary>
[JsonDerivedType(typeof(SearchResponseActivityItem), "activity")]
public abstract record SearchResponseItem;
