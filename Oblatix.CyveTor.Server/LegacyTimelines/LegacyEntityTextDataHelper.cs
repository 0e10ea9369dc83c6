/*
 * Converts entity "text data" between XML strings and key/value pairs. GetValuesFromTextData reads
 * the root element's children as camel-case keys. The GetTextData methods go the other way: they
 * turn an ExpandoObject, plus an optional related activity id and notes, into one-line XML. Its
 * root name is built from a schema prefix and the entity type name. Schemas missing from the
 * prefix map get no text data.
 */
using System.Dynamic;
using System.Xml.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
	/// <summary>
	/// Maps schema type names to root-name prefixes. This map decides both whether text data is
	/// written and what its root is called.
	/// </summary>
	private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new()
	{
		{ ChangeLogSchemas.Application.Type.Name, "Application" },
		{ ChangeLogSchemas.Document.Type.Name, "Document" },
		{ ChangeLogSchemas.ComputerUsage.Type.Name, "ComputerUsage" },
		{ ChangeLogSchemas.Tag.Type.Name, "Tag" }
	};

	public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string textData)
	{
		// The leading byte order mark character is dropped so that the text handed to
		// XDocument.Parse begins with the markup itself.
		if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
		{
			textData = textData.Substring(1);
		}

		// Because this is an iterator, none of this runs until enumeration starts. A null or empty
		// string yields nothing, and malformed XML throws during enumeration.
		var root = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;
		if (root == null)
			yield break;

		foreach (var xElement in root.Elements())
		{
			if (xElement.Name.LocalName == "IsOvernightActivity")
				continue;

			// Self-closing elements such as <Notes/> produce no pair, while <Notes></Notes> yields
			// an empty string value.
			if (!xElement.IsEmpty)
			{
				object value;
				// A parsable RelatedActivityId such as "42" comes back as the int 42, while any
				// other value stays a string.
				if (xElement.Name.LocalName == "RelatedActivityId" && int.TryParse(xElement.Value, out var activityId))
				{
					value = activityId;
				}
				else
				{
					value = xElement.Value;
				}

				yield return new KeyValuePair<string, object>(xElement.Name.LocalName.ToCamelCase(), value);
			}
		}
	}

	public static string GetTextDataFromActivity(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, ExpandoObject other)
	{
		return GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);
	}

	public static string GetTextDataFromGroup(string schemaName, string entityTypeName, ExpandoObject other)
	{
		return GetTextData(schemaName, entityTypeName, null, null, other);
	}

	private static string GetTextData(string schemaName, string entityTypeName, int? relatedActivityId, string notes, ExpandoObject other)
	{
		// Null is returned here only when there is nothing at all to write: no other values, no
		// related activity id and no notes.
		if (other == null || !other.Any())
		{
			if (relatedActivityId == null && notes == null)
				return null;
		}

		// Unknown schemas return null here, so the throw in GetTextDataRootName is not reached
		// from this method.
		if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
			return null;

		var data = other ?? Enumerable.Empty<KeyValuePair<string, object>>();
		if (relatedActivityId != null)
			data = data.Append(new KeyValuePair<string, object>("RelatedActivityId", relatedActivityId.Value));
		if (notes != null)
			data = data.Append(new KeyValuePair<string, object>("Notes", notes));

		// Keys are Pascal-cased, the reverse of the ToCamelCase step in GetValuesFromTextData, so
		// written text data reads back with the same keys.
		var elements = data
			.Select(e => new XElement(e.Key.ToPascalCase(), e.Value))
			.ToArray();

		if (!elements.Any())
			return null;

		var rootName = GetTextDataRootName(schemaName, entityTypeName);
		return new XElement(rootName, elements).ToString(SaveOptions.DisableFormatting);
	}

	private static XName GetTextDataRootName(string schemaName, string entityTypeName)
	{
		var prefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);
		if (prefix == null)
			throw new InvalidOperationException("Unknown text data schema name: " + schemaName);

		// For example, the prefix "Tag" and the entity type "Group" give the root
		// "TagGroupTextData".
		return prefix + entityTypeName + "TextData";
	}
}
