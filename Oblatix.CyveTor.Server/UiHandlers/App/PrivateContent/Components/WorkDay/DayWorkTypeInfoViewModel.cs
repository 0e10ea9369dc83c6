/*
 * Pairs a day's work type with an optional display name.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

public sealed record DayWorkTypeInfoViewModel(DayWorkTypeModel Type, string? Name);
