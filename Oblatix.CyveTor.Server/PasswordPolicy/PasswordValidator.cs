namespace Oblatix.CyveTor.Server.PasswordPolicy;

public sealed record PasswordValidatorResult(bool Success, string Message);

/// <summary>
/// A password has at least eight characters and does not contain the user's own inputs, such as
/// the username.
/// </summary>
public class PasswordValidator
{
    public const int MinimumLength = 8;

    public PasswordValidatorResult Validate(string? password, string[] userInputs)
    {
        if (string.IsNullOrEmpty(password) || password.Length < MinimumLength)
            return new(false, $"The password must have at least {MinimumLength} characters.");
        if (userInputs.Any(a => !string.IsNullOrEmpty(a) && password.Contains(a, StringComparison.OrdinalIgnoreCase)))
            return new(false, "The password must not contain the username.");
        return new(true, "");
    }
}
