using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;
using Oblatix.CyveTor.Server.TranslationServices;

namespace Oblatix.CyveTor.Server.Mailing.UserAccountMail;

/// <summary>
/// An activation or password-reset mail: its subject and set-password link.
/// </summary>
public sealed record UserAccountMailModel(string Subject, string Url, SetPasswordType Type, Translation Translation);
