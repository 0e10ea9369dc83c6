/*
 * Produces the WebCat API key for a locally registered instance. Instances without a snapshot or
 * registration get null, and non-WebCat identifiers are hashed with MD5 and Base64-encoded. WebCat
 * identifiers defer to WebCatApiKeyGenerator.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.CyveTorInstances;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

internal class LocalWebCatApiKeyProvider : IWebCatApiKeyProvider
{
    private readonly CyveTorInstance _cyveTorInstance;
    private readonly WebCatApiKeyGenerator _webCatApiKeyGenerator;
    /// <summary>
    /// One MD5 instance is shared by every call to this provider, one call at a time.
    /// </summary>
    private readonly HashAlgorithm _hashAlgorithm = MD5.Create();

    public LocalWebCatApiKeyProvider(IServiceProvider serviceProvider)
    {
        _cyveTorInstance = serviceProvider.GetRequiredService<CyveTorInstance>();
        _webCatApiKeyGenerator = serviceProvider.GetRequiredService<WebCatApiKeyGenerator>();
    }

    public async Task<string?> GenerateApiKey()
    {
        var instanceSnapshot = _cyveTorInstance.TryGetSnapshot();
        // A missing snapshot and an unregistered instance both yield null rather than a key.
        if (instanceSnapshot is null ||
            !instanceSnapshot.Registration.IsRegistered)
        {
            return null;
        }

        if (instanceSnapshot.InstanceIdentifier.Kind !=
            CyveTorInstanceIdentifierKind.WebCat)
        {
            // The lock serialises use of the shared MD5 instance; the 16-byte digest encodes to a
            // 24-character Base64 string.
            lock (_hashAlgorithm)
                return Convert.ToBase64String(_hashAlgorithm
                    .ComputeHash(Encoding.UTF8.GetBytes(instanceSnapshot.InstanceIdentifier.Value)));
        }

        // The generator itself caches after its first read.
        return await _webCatApiKeyGenerator.GenerateApiKey();
    }
}
