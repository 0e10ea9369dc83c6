/*
 * Derives a WebCat API key from a PersonalSummaryReports document date. The first call reads
 * storage, signs the date's day number with HMAC-SHA256 under a fixed key and caches the result,
 * null included, for every later call.
 */
using Oblatix.CyveTor.Shared.DocumentDb;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

internal class WebCatApiKeyGenerator
{
    private readonly DocumentDatabase _documentDatabase;

    private string? _serializedDate;
    private bool _readLatestDateFromDocumentDatabase;
    private readonly string _hashingKey;

    public WebCatApiKeyGenerator(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
        _hashingKey = GetHashingKey();
    }

    private string GetHashingKey()
    {
        return "<hashing-key>";
    }

    public async Task<string?> GenerateApiKey()
    {
        if (!_readLatestDateFromDocumentDatabase)
        {
            var documentMetadata = await _documentDatabase
                .GetMetadataAsync("PersonalSummaryReports", DocumentQuery.All, CancellationToken.None)
                .ToArrayAsync()
                .ConfigureAwait(false);
            // MinBy picks the document with the smallest UpdatedUtcTime; no documents give a null
            // date and a null key.
            var latestDocumentMetadata = documentMetadata.MinBy(a => a.UpdatedUtcTime);
            DateOnly? latestDate = latestDocumentMetadata is null
                ? null
                : DateOnly.FromDateTime(latestDocumentMetadata.UpdatedUtcTime);

            if (latestDate is null)
            {
                _serializedDate = null;
            }
            else
            {
                // DayNumber is an int day count, so GetBytes yields four bytes in the machine's
                // byte order.
                var bytes = BitConverter.GetBytes(latestDate.Value.DayNumber);
                _serializedDate = GenerateHash(bytes);
            }
            
            _readLatestDateFromDocumentDatabase = true;
        }

        return _serializedDate;
    }

    private string GenerateHash(byte[] data)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_hashingKey));
        var mac = hmac.ComputeHash(data);
        // Four data bytes encode to 8 Base64 characters and the 32-byte MAC to 44, giving a
        // 53-character key.
        return $"{Convert.ToBase64String(data)}-{Convert.ToBase64String(mac)}";
    }
}
