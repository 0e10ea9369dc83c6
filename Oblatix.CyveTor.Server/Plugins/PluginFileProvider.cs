/*
 * Maps request paths of the form /pluginId/rest to files under that plugin's static root, with one
 * PhysicalFileProvider cached per plugin id regardless of case. Empty or missing paths fall back
 * to the plugin's index.html, wrapped in an IndexFileInfo whose base href points at the request
 * path base plus the plugin id. Those wrappers are cached per path base until the original file's
 * length or timestamp changes. Directory listings and change watching are not supported.
 */
using Oblatix.CyveTor.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using System.Collections.Concurrent;
using System.Linq;

namespace Oblatix.CyveTor.Server.Plugins;

public class PluginFileProvider : IFileProvider, IDisposable
{
    private readonly PluginStaticFileRootProvider _rootProvider;
    private readonly IHttpContextAccessor _httpContextAccessor;

    private readonly ConcurrentDictionary<string, PhysicalFileProvider> _fileProviders = new ConcurrentDictionary<string, PhysicalFileProvider>(StringComparer.OrdinalIgnoreCase);
    private readonly LruCache<string, IndexFileInfo> _indexFileInfoCache = new LruCache<string, IndexFileInfo>(maxItemCount: 1000);

    public PluginFileProvider(PluginStaticFileRootProvider rootProvider, IHttpContextAccessor httpContextAccessor)
    {
        _rootProvider = rootProvider;
        _httpContextAccessor = httpContextAccessor;
    }

    public IDirectoryContents GetDirectoryContents(string subpath)
    {
        return NotFoundDirectoryContents.Singleton;
    }

    public IFileInfo GetFileInfo(string subpath)
    {
        var (pluginId, fileProvider, fileSubpath) = GetOrCreateFileProvider(subpath);

        if (fileProvider == null)
            return new NotFoundFileInfo(subpath);

        // An empty fileSubpath, as for "/p1" or "/p1/", goes straight to index.html, and any other
        // path that doesn't exist falls back to it too.
        if (fileSubpath != "")
        {
            var fileInfo = fileProvider.GetFileInfo(fileSubpath);

            if (fileInfo.Exists)
                return fileInfo;
        }

        var indexFileInfo = fileProvider.GetFileInfo("index.html");

        // Without an index.html, the physical provider's not-found info is returned unchanged.
        if (!indexFileInfo.Exists) 
            return indexFileInfo;

        return GetOrCreateIndexFileInfo(indexFileInfo, pluginId);
    }

    public IChangeToken Watch(string filter)
    {
        return NullChangeToken.Singleton;
    }

    public void Dispose()
    {
        foreach (string id in _fileProviders.Keys)
        {
            if (_fileProviders.TryRemove(id, out var provider))
            {
                provider?.Dispose();
            }
        }
    }

    private (string? pluginId, PhysicalFileProvider? fileProvider, string fileSubpath) GetOrCreateFileProvider(string subpath)
    {
        // "/p1/js/app.js" splits into ["", "p1", "js", "app.js"], giving plugin id "p1" and
        // subpath "js/app.js". "/" splits into ["", ""] and is treated as not found.
        string[] parts = subpath.Split('/');

        if (parts.Length == 1 || parts[1] == "")
            return (null, null, null!);

        string pluginId = parts[1];

        if (!_fileProviders.TryGetValue(pluginId, out var fileProvider))
        {
            string? pluginRootPath = _rootProvider.GetRoot(pluginId);

            // Unknown or disabled plugins get a null root, for which Directory.Exists returns
            // false. Such ids are never cached, so they are checked again on every request.
            if (!Directory.Exists(pluginRootPath))
                return (null, null, null!);

            fileProvider = _fileProviders.GetOrAdd(pluginId, (string _) => new PhysicalFileProvider(pluginRootPath));
        }

        return (pluginId, fileProvider, string.Join('/', parts.Skip(2)));
    }

    private IFileInfo GetOrCreateIndexFileInfo(IFileInfo indexFile, string? pluginId)
    {
        string pathBase = GetPathBase(pluginId);

        if (pathBase == "/")
            return indexFile;

        // Upper-casing makes the key case-insensitive, so /App/p1/ and /app/P1/ share one entry.
        string cacheKey = pathBase.ToUpperInvariant();

        if (_indexFileInfoCache.TryGetValue(cacheKey, out var existingIndexFileInfo)) 
        {
            // A cached wrapper is reused only while the original has the same length and
            // timestamp. Otherwise it is dropped and rebuilt, so Length and content are fresh.
            if (existingIndexFileInfo.OriginalFileInfo.Length == indexFile.Length &&
                existingIndexFileInfo.OriginalFileInfo.LastModified == indexFile.LastModified)
            {
                return existingIndexFileInfo;
            }

            _indexFileInfoCache.Remove(cacheKey);
        }

        var result = new IndexFileInfo(indexFile, pathBase);
        _indexFileInfoCache[cacheKey] = result;

        return result;
    }

    private string GetPathBase(string? pluginId) 
    {
        // Needs an active HTTP request. A PathBase of "/app" gives "/app/p1/", and an empty
        // PathBase gives "/p1/".
        string pathBaseHost = _httpContextAccessor.HttpContext!.Request.PathBase;

        if (string.IsNullOrEmpty(pathBaseHost))
        {
            pathBaseHost = "/";
        }
        else if (!pathBaseHost.EndsWith("/"))
        {
            pathBaseHost += "/";
        }

        if (pluginId != null)
        {
            pathBaseHost += pluginId + "/";
        }

        return pathBaseHost;
    }
}
