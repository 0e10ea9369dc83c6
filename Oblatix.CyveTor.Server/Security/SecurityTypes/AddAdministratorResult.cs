/*
 * Outcomes of adding an administrator: created, or the reason it was not.
 */
namespace Oblatix.CyveTor.Server.Security.SecurityTypes;

public enum AddAdministratorResult
{
    Created,
    InvalidUsername,
    InvalidPassword,
    AlreadyExists
}
