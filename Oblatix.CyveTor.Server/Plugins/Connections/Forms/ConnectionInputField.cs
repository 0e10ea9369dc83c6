/*
 * Describes a text or number input on a plug-in connection form, optionally shown only when
 * another field has a given value.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

public record ConnectionInputField(string Id, string Type, string Label, string? DependsOn = null, bool? DependsValue = null,
    string? Value = null, string? HelpText = null) : ConnectionField(Id, Label)
{
    /// <summary>
    /// Accepted values for Type.
    /// </summary>
    public const string TypeString = "string";
    public const string TypeNumber = "number";
}
