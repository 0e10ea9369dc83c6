namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

/// <summary>
/// A field of a form, its value sent under its id. Where a field names DependsOn, it is shown only
/// while that field holds DependsValue.
/// </summary>
public abstract record ConnectionField(string Id, string Label);
