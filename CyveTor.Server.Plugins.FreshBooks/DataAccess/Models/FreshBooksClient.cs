/*
 * Reads a FreshBooks client, with the first and last names taken from the "fname" and "lname"
 * fields.
 */
using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

public record FreshBooksClient(int Id, string? Organization, [property: JsonPropertyName("fname")] string? FirstName,
    [property: JsonPropertyName("lname")] string? LastName);
