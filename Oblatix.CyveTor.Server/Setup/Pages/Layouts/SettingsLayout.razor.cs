/*
 * Wraps a setup page in a shared frame: a loading overlay, a title bar with a back link, the page
 * content, and a footer with one primary action button. The parent controls it through parameters,
 * and IsLoading and CancellationTokenSource can be two-way bound, so the layout reports changes
 * back through their Changed callbacks. On initialization it subscribes to loading-context
 * messages and shows their text in the overlay. It also loads the translations used for button
 * labels. The primary action, OnOk, runs from the footer button or from an Enter key-up anywhere
 * inside the frame, and Dispose ends the message subscription.
 */
using Oblatix.CyveTor.Server.Setup.Components;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.TranslationServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Oblatix.CyveTor.Server.Setup.Pages.Layouts;

public class SettingsLayout : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to each element this class renders itself, so styles scoped to
    /// this value apply; child content and the Icon component do not receive it.
    /// </summary>
    private const string CssScope = "b-whmdahiuq6";

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? AdditionalFooterButtons { get; set; }
    private CancellationTokenSource? _cancellationTokenSource;
    [Parameter]
    public CancellationTokenSource? CancellationTokenSource
    {
        get => _cancellationTokenSource;
        set
        {
            // Only a real change notifies the parent; assigning the same instance, including null
            // over null, fires no callback, so two-way binding does not echo back.
            if(_cancellationTokenSource == value)
            {
                return;
            }
            _cancellationTokenSource = value;
            CancellationTokenSourceChanged.InvokeAsync(value);
        }
    }
    [Parameter] public EventCallback<CancellationTokenSource?> CancellationTokenSourceChanged { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public bool ShowOkButton { get; set; } = true;
    [Parameter] public bool ShowFinishButton { get; set; }
    [Parameter] public bool ShowNextButton { get; set; } = true;
    [Parameter] public bool HideAllButtons { get; set; }
    [Parameter] public bool OffsetAdditionalButtons { get; set; }
    [Parameter] public bool AllowOnEnter { get; set; } = true;
    private bool _isLoading;
    [Parameter]
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            // Same pattern as CancellationTokenSource: the parent hears about a change only when
            // the value actually differs.
            if(_isLoading == value)
            {
                return;
            }
            _isLoading = value;
            IsLoadingChanged.InvokeAsync(value);
        }
    }
    [Parameter] public EventCallback<bool> IsLoadingChanged { get; set; }

    [Parameter] public string? BackUrl { get; set; }
    [Parameter] public Func<Task>? OnOk { get; set; }
    [Inject] public NavigationManager NavigationManager { get; set; } = null!;
    [Inject] public TranslationCache TranslationCache { get; set; } = null!;
    [Inject] public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider { get; set; } = null!;
    [Inject] public IObservable<LoadingContextChanged> LogObservable { get; set; } = null!;
    [Inject] public IJSRuntime JsRuntime { get; set; } = null!;
    /// <summary>
    /// Null until OnInitializedAsync finishes loading it; renders before that show empty button
    /// labels because every lookup goes through the null-conditional access.
    /// </summary>
    public Translation? Translation;
    /// <summary>
    /// Holds the latest loading-context message text; it is shown only while IsLoading is true.
    /// </summary>
    public string? LoadingText;
    private IDisposable? _loadingSubscription;

    protected override async Task OnInitializedAsync()
    {
        // The subscription is kept so that Dispose ends it when the page leaves.
        _loadingSubscription = LogObservable.Subscribe(OnLoadingContextChanged);
        // The subscription is created before this await, so messages published while translations
        // load already update LoadingText.
        Translation = await TranslationCache.GetTranslationAsync(false, CancellationToken.None);
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is not checked, so the script call runs after every render and also reaches
        // icons that appear in later renders.
        await JsRuntime.InvokeVoidAsync("createLucideIcons");
    }

    private async Task OnEnter(KeyboardEventArgs a)
    {
        // Code is compared lower-cased, so "Enter" matches, while the keypad's "NumpadEnter"
        // becomes "numpadenter" and does not. The action is skipped while loading, when Enter is
        // disabled, or when no OnOk is set.
        if(a.Code?.ToLowerInvariant() == "enter" && AllowOnEnter && !IsLoading && OnOk != null)
        {
            await OnOk();
        }
    }

    /// <summary>
    /// Null-conditional because the subscription exists only once OnInitializedAsync has run.
    /// </summary>
    public void Dispose() => _loadingSubscription?.Dispose();

    public void OnLoadingContextChanged(LoadingContextChanged loadingContextChanged)
    {
        LoadingText = loadingContextChanged.LoadingText;
        // Messages may arrive off the renderer's thread, so the re-render is dispatched through
        // InvokeAsync instead of calling StateHasChanged directly.
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers belong to source positions, not output elements, and the renderer's
        // diffing relies on them; skipped conditional branches keep their numbers, so any new
        // element needs an unused number.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mx-auto px-2 content-container p-0");
        // Key-up events bubble from any focused field inside the frame, so pressing Enter in a
        // child input triggers OnOk.
        builder.AddAttribute(2, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnEnter));
        builder.AddAttribute(3, CssScope);

        // This container stays open until the end of the method, so setup-content and everything
        // below it render inside it, after the optional overlay.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "loading-container");
        builder.AddAttribute(6, "id", "loadingContainer");
        builder.AddAttribute(7, CssScope);
        if(IsLoading)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "is-loading");
            builder.AddAttribute(10, CssScope);
            // The inner row appears only if there is text or a cancel button to show; with
            // neither, the overlay is an empty is-loading div.
            if(!string.IsNullOrEmpty(LoadingText) || CancellationTokenSource != null)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "d-flex justify-content-between load");
                builder.AddAttribute(13, CssScope);
                if(!string.IsNullOrEmpty(LoadingText))
                {
                    builder.OpenElement(14, "p");
                    builder.AddAttribute(15, "class", "loading-text mt-3 mb-0");
                    builder.AddAttribute(16, CssScope);
                    builder.AddContent(17, LoadingText);
                    builder.CloseElement();
                }
                if(CancellationTokenSource != null)
                {
                    builder.OpenElement(18, "button");
                    builder.AddAttribute(19, "class", "btn btn-gray-border");
                    // Clicking calls Cancel on the bound source directly; the layout itself
                    // neither clears IsLoading nor replaces the source.
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancellationTokenSource.Cancel));
                    // Without loading text above it, the button gets a top margin to take the
                    // text's place.
                    builder.AddAttribute(21, "style", string.IsNullOrEmpty(LoadingText) ? "margin-top: 105px;" : "");
                    builder.AddAttribute(22, CssScope);
                    builder.AddContent(23, Translation?.Mapper.GetValueOrDefault("cancel"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "setup-content");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "setup-title");
        builder.AddAttribute(29, CssScope);
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "d-flex align-items-center gap-12px");
        builder.AddAttribute(32, CssScope);
        if(!HideAllButtons)
        {
            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "class", "btn btn-gray-border-icon");
            // BaseUri always ends with a slash, so a relative BackUrl of step2 under /app/ gives
            // /app/step2; a null BackUrl links to the base URI itself.
            builder.AddAttribute(35, "href", NavigationManager.BaseUri + BackUrl);
            builder.AddAttribute(36, CssScope);
            builder.OpenComponent<Icon>(37);
            builder.AddComponentParameter(38, "Name", "arrow-left");
            builder.CloseComponent();
            builder.CloseElement();
        }
        if(!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "title");
            builder.AddAttribute(41, CssScope);
            builder.AddContent(42, Title);
            builder.CloseElement();
        }
        builder.CloseElement();
        if(!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "setup-description");
            builder.AddAttribute(45, CssScope);
            // Cast to MarkupString, so the description is inserted as raw HTML rather than encoded
            // text and may carry formatting tags.
            builder.AddContent(46, (MarkupString)Description);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(47, "\r\n            ");
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "settings-content");
        builder.AddAttribute(50, CssScope);
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, CssScope);
        builder.AddContent(53, ChildContent);
        builder.CloseElement();

        builder.AddMarkupContent(54, "\r\n                ");
        builder.OpenElement(55, "div");
        // With OffsetAdditionalButtons set, the extra buttons and the primary button are pushed to
        // opposite ends of the row.
        builder.AddAttribute(56, "class", OffsetAdditionalButtons ? "d-flex justify-content-between" : "d-flex");
        builder.AddAttribute(57, CssScope);
        if(AdditionalFooterButtons != null)
        {
            builder.OpenElement(58, "div");
            // When the primary buttons are hidden, the extra buttons take the full row width.
            builder.AddAttribute(59, "class", HideAllButtons ? "w-100" : "");
            builder.AddAttribute(60, CssScope);
            builder.AddContent(61, AdditionalFooterButtons);
            builder.CloseElement();
        }
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "d-flex");
        builder.AddAttribute(64, CssScope);
        if(!HideAllButtons)
        {
            // At most one primary button renders, and only when OnOk is set: Ok wins over Finish,
            // and Finish over Next. Because ShowOkButton defaults to true, a caller gets Finish
            // only with ShowOkButton false and ShowFinishButton true. Next appears when both are
            // false, since ShowNextButton defaults to true.
            if(ShowOkButton && OnOk != null)
            {
                builder.OpenElement(65, "button");
                builder.AddAttribute(66, "class", "btn btn-green-fill");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
                builder.AddAttribute(68, CssScope);
                builder.AddContent(69, Translation?.Mapper.GetValueOrDefault("ok"));
                builder.CloseElement();
            }
            else if(ShowFinishButton && OnOk != null)
            {
                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "class", "btn btn-green-fill order-4");
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
                builder.AddAttribute(73, CssScope);
                builder.AddContent(74, Translation?.Mapper.GetValueOrDefault("finish"));
                builder.CloseElement();
            }
            else if(ShowNextButton && OnOk != null)
            {
                builder.OpenElement(75, "button");
                builder.AddAttribute(76, "class", "btn btn-green-fill order-4");
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
                builder.AddAttribute(78, CssScope);
                builder.AddContent(79, Translation?.Mapper.GetValueOrDefault("next"));
                builder.CloseElement();
            }
        }
        // These six closes end, innermost first, the button group, footer row, settings-content,
        // setup-content, the loading container and the outer frame.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
