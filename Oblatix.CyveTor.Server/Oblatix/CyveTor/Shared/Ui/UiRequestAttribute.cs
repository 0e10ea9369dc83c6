namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// Marks a request the browser may send by name; without an access level it needs a sign-in.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access = UiRequestAccess.Authorized) : Attribute
{
    public UiRequestAccess Access { get; } = access;
}
