/*
 * Setup page where the server's display language is chosen and saved. OnInitializedAsync loads the
 * translations, the stored language when the setup database is ready, and the list of languages.
 * BuildContent renders them as a select whose change handler updates _language, and OnOK writes
 * that choice to the global settings and returns to the index page. IsLoading hides the form while
 * either step runs.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages.Layouts;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;

[Route("/language")]
public class Language : ComponentBase
{
  [Inject]
  public NavigationManager NavigationManager
  {
    get;
    set;
  } = null!;

  [Inject]
  public ISetupDatabaseServiceProvider SetupDatabaseServiceProvider
  {
    get;
    set;
  } = null!;

  [Inject]
  public ILogger<Language> Logger
  {
    get;
    set;
  } = null!;

  [Inject]
  public LanguagesEnumerator LanguagesEnumerator
  {
    get;
    set;
  } = null!;

  [Inject]
  public TranslationCache TranslationCache
  {
    get;
    set;
  } = null!;

  public Translation Translation = null!;
  public LanguageModel[] Languages = Array.Empty<LanguageModel>();
  /// <summary>
  /// Stays "en" when the setup database is not initialized or loading fails, so that option is
  /// preselected.
  /// </summary>
  private string _language = "en";
  public bool IsLoading;

  protected override async Task OnInitializedAsync()
  {
    IsLoading = true;
    // Renders once with IsLoading set, so the layout shows its loading state before the awaits
    // below.
    await InvokeAsync(StateHasChanged);

    try
    {
      Translation = await TranslationCache.GetTranslationAsync();

      if (SetupDatabaseServiceProvider.IsInitialized)
      {
        var globalAppSettings = SetupDatabaseServiceProvider.GetRequiredService<GlobalAppSettings>();
        _language = globalAppSettings.GetSnapshot().GetDisplayLanguage();
      }

      Languages = LanguagesEnumerator.GetAllLanguages();
      await base.OnInitializedAsync();
    }
    catch (Exception e)
    {
      // Failures are only logged, so Translation may stay null; that is why rendering reads it
      // with ?. .
      Logger.LogError(e, e.Message);
    }
    finally
    {
      IsLoading = false;
    }
  }

  /// <summary>
  /// Builds raw option markup. For example, ShortName "de" while _language is "de" gives &lt;option
  /// value="de" selected&gt;German&lt;/option&gt;, so the select opens on the stored language.
  /// </summary>
  private string GetSelectedLanguageHtml(LanguageModel language)
  {
    return $"<option value=\"{language.ShortName}\"" +
           $"{(language.ShortName == _language ? " selected" : "")}>{language.LongName}</option>";
  }


  private void SetLanguage(ChangeEventArgs a)
  {
    if (a.Value == null)
      return;

    _language = a.Value.ToString() ?? string.Empty;
  }

  public async Task OnOK()
  {
    IsLoading = true;
    await InvokeAsync(StateHasChanged);
    try
    {
      // Without an initialized database nothing is saved, yet the page still navigates to the
      // index.
      if (SetupDatabaseServiceProvider.IsInitialized)
      {
        var globalAppSettings = SetupDatabaseServiceProvider.GetRequiredService<GlobalAppSettings>();

        using (IGlobalAppSettingsUpdater updater = await globalAppSettings.GetUpdaterAsync().ConfigureAwait(false))
        {
          updater.SetDisplayLanguage(_language);
          await updater.CommitAsync().ConfigureAwait(false);
        }
      }

      NavigationManager.NavigateTo(Urls.Index());
    }
    catch (Exception e)
    {
      Logger.LogError(e, e.Message);
      // IsLoading is reset only on failure, so the form reappears; on success the page is left
      // while still loading.
      IsLoading = false;
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<SettingsLayout>(0);
    builder.AddComponentParameter(1, "ShowOkButton", true);
    builder.AddComponentParameter(2, "OnOk", new Func<Task>(OnOK));
    builder.AddComponentParameter(3, "AllowOnEnter", false);
    builder.AddComponentParameter(4, "Title", Translation?.Mapper.GetValueOrDefault("setup.languageTitle"));
    builder.AddComponentParameter(5, "Description", Translation?.Mapper.GetValueOrDefault("setup.chooseLanguageDescription"));
    builder.AddComponentParameter(6, "IsLoading", IsLoading);
    builder.AddComponentParameter(7, "IsLoadingChanged", EventCallback.Factory.Create<bool>(this, value => IsLoading = value));
    builder.AddAttribute(8, "ChildContent", new RenderFragment(BuildContent));
    builder.CloseComponent();
  }

  private void BuildContent(RenderTreeBuilder builder)
  {
    // While loading, no child content is built, so the select is never built from an unset
    // Translation or an empty Languages array.
    if (IsLoading)
      return;

    builder.OpenElement(9, "label");
    builder.OpenElement(11, "p");
    builder.AddContent(13, Translation?.Mapper.GetValueOrDefault("setup.chooseLanguage"));
    builder.AddContent(14, ":");
    builder.CloseElement();
    builder.OpenElement(16, "select");
    // Only records the choice; nothing is saved until OnOK runs.
    builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetLanguage));
    foreach (var language in Languages)
      builder.AddContent(19, new MarkupString(GetSelectedLanguageHtml(language)));
    builder.CloseElement();
    builder.CloseElement();
  }
}
