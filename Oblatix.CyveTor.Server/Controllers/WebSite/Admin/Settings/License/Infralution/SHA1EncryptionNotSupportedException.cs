namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

/// <summary>
/// Exception thrown when FIPS Compliance is enabled (and SHA1 is not supported)
/// </summary>
public class SHA1EncryptionNotSupportedException : Exception
{
    #region Constructors

    /// <summary>
    /// Thrown when FIPS mode blocks SHA1, so callers can report that case apart from other
    /// failures.
    /// </summary>
    public SHA1EncryptionNotSupportedException() 
        : base()
    {
    }

    public SHA1EncryptionNotSupportedException(string? message) 
        : base(message)
    {
    }

    public SHA1EncryptionNotSupportedException(string ?message, Exception ?inner) 
        : base(message, inner)
    {
    }
    #endregion Constructors
}
