/*
 * Message carrying new source settings, published through the settings-changed observable that the
 * startup service subscribes to.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

public class TagCombinationListSourceSettingsChanged
{
    public TagCombinationListSourceSettings NewSettings { get; }

    public TagCombinationListSourceSettingsChanged(TagCombinationListSourceSettings newSettings)
    {
        NewSettings = newSettings;
    }
}
