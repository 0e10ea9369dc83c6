/*
 * The two license kinds: a trial or a license.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public enum BitwaveLicenseType
{
    Trial,
    License
}
