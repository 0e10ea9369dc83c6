/*
 * Whether a license is to be added or left as it is.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public enum LicenseAction
{
    Add,
    None
}
