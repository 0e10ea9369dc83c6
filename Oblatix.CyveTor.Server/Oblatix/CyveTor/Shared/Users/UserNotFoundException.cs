/*
 * Exception thrown when a user lookup finds no user.
 */
namespace Oblatix.CyveTor.Shared.Users;

public class UserNotFoundException() : Exception("User not found.");
