using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages;

/// <summary>
/// A card: without <see cref="ButtonText"/> the whole card runs <see cref="Action"/>, with it only
/// the button does.
/// </summary>
public class ConfigSummaryViewModel(
    string title,
    string value,
    string description,
    string iconName,
    Action<NavigationManager> action,
    string? buttonText = null,
    bool isRequired = false,
    bool isDefaultValue = false)
{
    public string Title { get; } = title;
    public string Value { get; } = value;
    public string Description { get; } = description;
    public string IconName { get; } = iconName;
    public Action<NavigationManager> Action { get; } = action;
    public string? ButtonText { get; } = buttonText;
    public bool IsRequired { get; } = isRequired;
    public bool IsDefaultValue { get; } = isDefaultValue;
}
