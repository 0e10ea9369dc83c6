using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Validation;

namespace Oblatix.CyveTor.Server.ServerTagging.Validation;

public class ApprovedTagsService
{
    /// <summary>
    /// The approved tags of the tag combinations ("a, b") of a tag combination list.
    /// </summary>
    public ApprovedTagsContainer GetApprovedTagsContainer(string[] tagCombinations)
        => new(tagCombinations.Select(a => a.GetAllSingleTagsInSingleCasingFromTagCombination()).ToArray());
}
