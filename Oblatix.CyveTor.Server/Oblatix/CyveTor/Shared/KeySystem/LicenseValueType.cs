/*
 * Whether a license value is absent or holds a license.
 */
namespace Oblatix.CyveTor.Shared.KeySystem;

internal enum LicenseValueType
{
    None,
    License
}
