/*
 * Provides one shared MVC JSON output formatter built on the default UI request serializer
 * options.
 */
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Oblatix.CyveTor.Server.Ui;

public static class UiRequestJsonOutputFormatter
{
    public static readonly SystemTextJsonOutputFormatter Default = new(UiRequestJsonOptions.Default);
}
