/*
 * A language, given by its culture name and its native display name.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

public record LanguageModel(string ShortName, string LongName);
