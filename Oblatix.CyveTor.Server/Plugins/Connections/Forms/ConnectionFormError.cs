/*
 * Ties a validation message to the id of the form field it concerns.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

public record ConnectionFormError(string FieldId, string Message);
