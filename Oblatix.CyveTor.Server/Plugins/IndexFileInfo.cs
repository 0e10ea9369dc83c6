/*
 * Serves a plugin's index.html with its base href rewritten to a given path base, as a file that
 * always exists and has no physical path. The constructor reads and rewrites the original once to
 * fix Length. CreateReadStream reads and rewrites it again on every call, so Length matches the
 * stream only while the original content stays the same.
 */
using Oblatix.CyveTor.Shared.TimeProviders;
using Microsoft.Extensions.FileProviders;
using System.Text;

namespace Oblatix.CyveTor.Server.Plugins;

public class IndexFileInfo : IFileInfo
{
    private readonly string _pathBase;

    public IFileInfo OriginalFileInfo { get; }
    public bool Exists => true;
    public long Length { get; }
    public string? PhysicalPath => null;
    public string Name => OriginalFileInfo.Name;
    public DateTimeOffset LastModified { get; }
    public bool IsDirectory => false;

    public IndexFileInfo(IFileInfo originalFileInfo, string pathBase)
    {
        _pathBase = pathBase;

        OriginalFileInfo = originalFileInfo;
        // The length of the rewritten content in UTF-8 bytes, as it is served.
        Length = Encoding.UTF8.GetByteCount(UpdatePathBase(ReadOriginalFileContent()));
        // Set from Clock.System when the instance is built, not copied from the original file.
        LastModified = Clock.System.Now();
    }

    public Stream CreateReadStream()
    {
        var content = UpdatePathBase(ReadOriginalFileContent());

        return new MemoryStream(Encoding.UTF8.GetBytes(content));
    }

    private string ReadOriginalFileContent()
    {
        using (var stream = OriginalFileInfo.CreateReadStream())
        {
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    private string UpdatePathBase(string content)
    {
        const string pathBaseTag = "<base href=\"";
        // When the tag is missing, IndexOf gives -1, so index becomes pathBaseTag.Length - 1,
        // which the check below catches.
        int index = content.IndexOf(pathBaseTag, StringComparison.Ordinal) + pathBaseTag.Length;

        // A file without a base tag is served unchanged.
        if (index < pathBaseTag.Length)
            return content;

        // Replaces the single character after the opening quote. With pathBase "/app/p1/", <base
        // href="/"> becomes <base href="/app/p1/">. Only the first matching tag is changed.
        return content.Remove(index, 1).Insert(index, _pathBase);
    }
}
