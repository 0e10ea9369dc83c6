/*
 * Serves the WebCat API key from global app settings and caches it until a settings change marks
 * it stale. A change notification only flips a flag, and the next GenerateApiKey call re-reads the
 * value under the same lock.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

public class CloudWebCatApiKeyProvider : IWebCatApiKeyProvider, IDisposable
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<CloudWebCatApiKeyProvider> _logger;
    private readonly IDisposable _appSettingsSubscription;

    private readonly object _syncRoot = new();
    /// <summary>
    /// Starts true so the first call reads the setting.
    /// </summary>
    private bool _refreshApiKey = true;
    private string? _apiKey;

    public CloudWebCatApiKeyProvider(
        GlobalAppSettings appSettings,
        ILogger<CloudWebCatApiKeyProvider> logger
    )
    {
        _appSettings = appSettings;
        _logger = logger;
        _appSettingsSubscription = _appSettings.Subscribe(OnAppSettingsChanged);
    }

    public Task<string?> GenerateApiKey()
    {
        lock (_syncRoot)
        {
            if (!_refreshApiKey)
            {
                return Task.FromResult(_apiKey);
            }

            var previous = _apiKey;
            _apiKey = _appSettings.GetSnapshot().Get<string>("automaticCategoryAssignment.apiKey");

            // Logs only when the value changed; on the first call previous is null, so any
            // non-null setting is logged.
            if (_apiKey != previous)
            {
                _logger.LogInformation(_apiKey == ""
                    ? "WebCat API key is not set"
                    : "WebCat API key has been set");
            }

            // Cleared inside the lock: a change arriving during the read waits for the lock and
            // then sets the flag again, so it is not lost.
            _refreshApiKey = false;
            return Task.FromResult(_apiKey);
        }
    }

    public void Dispose()
    {
        _appSettingsSubscription.Dispose();
    }
    
    private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot snapshot)
    {
        lock (_syncRoot)
        {
            _refreshApiKey = true;
        }
    }
}
