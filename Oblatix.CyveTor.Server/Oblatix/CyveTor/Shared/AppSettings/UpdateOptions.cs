namespace Oblatix.CyveTor.Shared.AppSettings;

[Flags]
public enum UpdateOptions
{
    None = 0,
    /// <summary>A null value removes the key instead of storing null.</summary>
    RemoveIfNull = 1,
    /// <summary>The value is stored even when the layers below already give the same value.</summary>
    UpdateIfEqualToDefault = 2,
}
