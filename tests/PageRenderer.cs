/*
 * Renders a Blazor component in memory with a custom Renderer and raises the events its elements
 * handle. Text and event lookups work by scanning each component's current render-tree frames.
 * UpdateDisplayAsync records the highest component id seen in any render batch, and RaiseAsync and
 * Text scan every id up to that one. All work runs on the renderer's own dispatcher. A navigation
 * manager fixed to a localhost base and a JS runtime that does nothing round out what the pages
 * need to run.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;

namespace CyveTor.Server.Tests;

/// <summary>
/// Renders a page of the wizard in memory and raises the events of its elements, as the browser
/// would through the Blazor circuit.
/// </summary>
public sealed class PageRenderer(IServiceProvider services) : Renderer(services, NullLoggerFactory.Instance)
{
    /// <summary>
    /// Highest component id seen in any render batch. RaiseAsync and Text scan every id from 0 up
    /// to it.
    /// </summary>
    private int _lastComponentId;

    /// <summary>
    /// Every render and event dispatch is marshalled through this dispatcher, which the renderer
    /// requires.
    /// </summary>
    public override Dispatcher Dispatcher { get; } = Dispatcher.CreateDefault();

    public Task RenderAsync<TPage>() where TPage : IComponent => Dispatcher.InvokeAsync(() =>
    {
        // Creates the page component and registers it as the root, then renders it on the
        // dispatcher.
        var componentId = AssignRootComponentId(InstantiateComponent(typeof(TPage)));
        return RenderRootComponentAsync(componentId);
    });

    /// <summary>
    /// Raises <paramref name="eventName"/> on the first <paramref name="element"/> that handles it
    /// and, where given, has the attribute with the value.
    /// </summary>
    public Task RaiseAsync(string eventName, EventArgs eventArgs, string element, string? attribute = null, string? value = null) => Dispatcher.InvokeAsync(() =>
    {
        for (var componentId = 0; componentId <= _lastComponentId; componentId++)
        {
            var frames = GetCurrentRenderTreeFrames(componentId);
            for (var i = 0; i < frames.Count; i++)
            {
                if (frames.Array[i].FrameType != RenderTreeFrameType.Element || frames.Array[i].ElementName != element) continue;
                // Attribute frames directly follow their element frame. The subtree length counts
                // the element itself, hence the minus one, and TakeWhile stops at the first child
                // frame.
                var attributes = frames.Array.Skip(i + 1).Take(frames.Array[i].ElementSubtreeLength - 1).TakeWhile(f => f.FrameType == RenderTreeFrameType.Attribute).ToArray();
                // Frames are structs, so when no attribute matches, FirstOrDefault yields a
                // default frame whose handler id is 0. The check below treats 0 as "no handler".
                var handler = attributes.FirstOrDefault(f => f.AttributeName == eventName).AttributeEventHandlerId;
                // The attribute value is compared as a string, so only string-valued attributes
                // can match a given value.
                if (handler != 0 && (attribute is null || attributes.Any(f => f.AttributeName == attribute && f.AttributeValue as string == value)))
                    return DispatchEventAsync(handler, null, eventArgs);
            }
        }
        // Reached only after every component's frames were scanned without a match; the exception
        // faults the returned task.
        throw new InvalidOperationException($"No {element} {attribute}=\"{value}\" handles {eventName}.");
    });

    /// <summary>
    /// The page's texts as they are shown, in order.
    /// </summary>
    public string Text() => Dispatcher.InvokeAsync(() => Regex.Replace(string.Join(" ", Enumerable.Range(0, _lastComponentId + 1)
        .SelectMany(componentId => GetCurrentRenderTreeFrames(componentId).Array.Take(GetCurrentRenderTreeFrames(componentId).Count))
        .Where(f => f.FrameType is RenderTreeFrameType.Text or RenderTreeFrameType.Markup)
        .Select(f => f.FrameType == RenderTreeFrameType.Text ? f.TextContent : f.MarkupContent)), @"\s+", " ")).Result;

    /// <summary>
    /// Nothing is displayed in memory. Each batch is used only to raise _lastComponentId to the
    /// largest updated component id.
    /// </summary>
    protected override Task UpdateDisplayAsync(in RenderBatch renderBatch)
    {
        for (var i = 0; i < renderBatch.UpdatedComponents.Count; i++)
            _lastComponentId = Math.Max(_lastComponentId, renderBatch.UpdatedComponents.Array[i].ComponentId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rethrows component exceptions, so a failing page surfaces in the test's render or event
    /// call.
    /// </summary>
    protected override void HandleException(Exception exception) => throw exception;
}

public sealed class TestNavigationManager : NavigationManager
{
    /// <summary>
    /// Base and current URI both start at the localhost root, so relative navigation resolves
    /// against it.
    /// </summary>
    public TestNavigationManager() => Initialize("http://localhost/", "http://localhost/");

    /// <summary>
    /// Navigation only updates Uri to the absolute target, so a test can read where a page
    /// navigated.
    /// </summary>
    protected override void NavigateToCore(string uri, NavigationOptions options) => Uri = ToAbsoluteUri(uri).ToString();
}

/// <summary>
/// Every JS interop call completes at once with the type's default value and has no effect.
/// </summary>
public sealed class NoJsRuntime : IJSRuntime
{
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => default;

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => default;
}
