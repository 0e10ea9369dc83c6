/*
 * Immutable pair of the served settings text and the quoted ETag derived from it.
 */
namespace Oblatix.CyveTor.Server.ClientSettings;

public class ClientSettingsCacheContent
{
    public string Content { get; }

    public string Etag { get; }
    
    public ClientSettingsCacheContent(string content, string etag)
    {
        Content = content;
        Etag = etag;
    }
}
