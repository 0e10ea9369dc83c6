/*
 * Pairs a user with whether it already existed or was just created.
 */
namespace Oblatix.CyveTor.Shared.Users;

public sealed record GetOrCreateUserResult(ServerUser ServerUser, bool Existed);
