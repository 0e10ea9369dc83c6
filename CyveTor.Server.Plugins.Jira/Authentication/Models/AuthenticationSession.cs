using CyveTor.Server.Plugins.Jira.Settings;

namespace CyveTor.Server.Plugins.Jira.Authentication.Models;

/// <summary>
/// An OAuth sign-in under way: with which configuration, for the administrator or a user, or only
/// to test the configuration.
/// </summary>
public record AuthenticationSession(Configuration Configuration, bool IsAdmin, bool IsTest);
