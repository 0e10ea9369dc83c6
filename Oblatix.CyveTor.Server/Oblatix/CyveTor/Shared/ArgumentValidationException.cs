namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A request's arguments are not valid; answered with 400.
/// </summary>
public class ArgumentValidationException(string message) : Exception(message);
