/*
 * Registers the readers, services and factory that UI request handlers depend on with Autofac.
 * Four are shared single instances, and the user picker provider uses the default lifetime. The
 * builder is returned so that registrations can be chained.
 */
using Autofac;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

namespace Oblatix.CyveTor.Server.UiHandlers;

public static class UiHandlerConfigurationExtensions
{
  public static ContainerBuilder RegisterUiHandlers(this ContainerBuilder builder)
  {
    builder.RegisterType< CategoriesRequestSourceDataReader>().SingleInstance();
    builder.RegisterType<ProductivityRequestSourceDataReader>().SingleInstance();
    builder.RegisterType<ProductivityAndCategoriesTopGroupsService>().SingleInstance();
    // Without SingleInstance, Autofac creates a new provider each time one is resolved.
    builder.RegisterType<UserPickerUsersAndTeamsProvider>().AsSelf();
    builder.RegisterType<EmailReportModelFactory>().SingleInstance();

    return builder;
  }
}
