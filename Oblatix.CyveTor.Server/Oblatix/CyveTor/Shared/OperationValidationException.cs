namespace Oblatix.CyveTor.Shared;

/// <summary>
/// The operation can't be done in the present state; answered with 400.
/// </summary>
public class OperationValidationException(string message) : Exception(message);
