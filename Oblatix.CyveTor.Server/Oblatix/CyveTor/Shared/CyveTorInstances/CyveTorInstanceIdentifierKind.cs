/*
 * The kinds of instance identifier; WebCat is the only one.
 */
namespace Oblatix.CyveTor.Shared.CyveTorInstances;

public enum CyveTorInstanceIdentifierKind
{
    WebCat
}
