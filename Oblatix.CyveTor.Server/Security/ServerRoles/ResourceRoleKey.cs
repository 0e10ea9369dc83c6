/*
 * Record equality lets this key dictionaries by value.
 */
namespace Oblatix.CyveTor.Server.Security.ServerRoles;

public sealed record ResourceRoleKey(ResourceKey ResourceKey, string ServerRoleId);
