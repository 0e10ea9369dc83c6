namespace Oblatix.CyveTor.Server;

/// <summary>
/// What was asked for does not exist; answered with 404.
/// </summary>
public class NotFoundException(string message) : Exception(message);
