/*
 * Tracks whether automatic category assignment is running and notifies users who may edit
 * productivity settings when that state changes. Start subscribes once to the running-state
 * stream. Each event starts an unawaited task that picks recipients, filters them by
 * authorization, stores the new state in IsAutomaticCategoriesUpdateRunning and then sends a
 * client event. Dispose ends the subscription.
 */
using System;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ClientEvents;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

public class AutomaticCategoriesUpdateRunningProvider : IDisposable
{
    private readonly ClientEventSender _clientEventSender;
    private readonly IObservable<AutomaticCategoriesUpdateRunningChanged> _isServiceRunningObservable;
    private readonly IUserDatabase _userDatabase;
    private readonly AuthorizationReader _authorizationReader;
    private readonly IUserAccessor _userAccessor;
    private readonly IMultitenancySettings _multitenancySettings;
    private IDisposable? _automaticUpdateRunningSubscription;
    private const string AutomaticCategoriesUpdateRunningChangedEventName 
        = nameof(AutomaticCategoriesUpdateRunningChanged);
    public bool IsAutomaticCategoriesUpdateRunning { get; private set; }

    public AutomaticCategoriesUpdateRunningProvider(
        ClientEventSender clientEventSender,
        IObservable<AutomaticCategoriesUpdateRunningChanged> isServiceRunningObservable,
        IUserDatabase userDatabase,
        AuthorizationReader authorizationReader,
        IUserAccessor userAccessor,
        IMultitenancySettings multitenancySettings)
    {
        _clientEventSender = clientEventSender;
        _isServiceRunningObservable = isServiceRunningObservable;
        _userDatabase = userDatabase;
        _authorizationReader = authorizationReader;
        _userAccessor = userAccessor;
        _multitenancySettings = multitenancySettings;
    }

    /// <summary>
    /// Call this once. A second call throws, and so does a call after Dispose, because the
    /// subscription field is never cleared.
    /// </summary>
    public void Start()
    {
        if (_automaticUpdateRunningSubscription != null)
        {
            throw new InvalidOperationException(
                "AutomaticUpdateRunningSubscription already started");
        }

        _automaticUpdateRunningSubscription = _isServiceRunningObservable.SafeSubscribe(OnIsServiceRunningChanged);
    }

    private void OnIsServiceRunningChanged(AutomaticCategoriesUpdateRunningChanged isRunningEvent)
    {
        // The task is not awaited, so the observer returns at once and the sending happens in the
        // background.
        SendClientEventForUsers(isRunningEvent).Forget();
    }

    private async Task SendClientEventForUsers(AutomaticCategoriesUpdateRunningChanged isRunningEvent)
    {
        // With multitenancy on, only the user from the current accessor is a candidate; otherwise
        // every user in the database is.
        var users = _multitenancySettings.Enabled
            ? new[] { _userAccessor.User }
            : await _userDatabase.GetAllUsersAsync(CancellationToken.None);
        var usersAuthorized = await _authorizationReader.GetAuthorizedUsersAsync(ResourceKey.Server, Operation.EditProductivity, users, CancellationToken.None);
        // The property changes only after both lookups complete, so it keeps the old value until
        // then.
        IsAutomaticCategoriesUpdateRunning = isRunningEvent.IsRunning;
        foreach (var user in usersAuthorized)
        {
            // Only the event name is sent; the running flag is not part of it.
            _clientEventSender.SendAndForget(user.UserId, AutomaticCategoriesUpdateRunningChangedEventName);
        }
    }

    public void Dispose()
    {
        _automaticUpdateRunningSubscription?.Dispose();
    }
}
