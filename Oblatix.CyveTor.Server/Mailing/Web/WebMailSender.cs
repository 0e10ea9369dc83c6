/*
 * Delivers a Mail by posting JSON to the configured mailing URL, one POST for each recipient batch
 * from CreateWebMails, all over one HttpClient. Each batch's errors are collected, and the
 * addresses of accepted batches are kept. If anything failed, a MailSendException carries all the
 * errors and the addresses that were reached. With throwOnFirstError, sending stops after the
 * first failed batch; otherwise every batch is tried.
 */
using Oblatix.CyveTor.Server.Mailing.Web.Model;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Json;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Text;

namespace Oblatix.CyveTor.Server.Mailing.Web;

public class WebMailSender : IMailSender
{
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly IHttpClientFactory _httpClientFactory;

    public WebMailSender(IGlobalAppSettingsSnapshot appSettingsSnapshot, IHttpClientFactory httpClientFactory)
    {
        _appSettingsSnapshot = appSettingsSnapshot;
        _httpClientFactory = httpClientFactory;
    }

    public async Task SendAsync(Mail mail, bool throwOnFirstError, CancellationToken cancellationToken)
    {
        var url = _appSettingsSnapshot.MailingUrl();
        // A missing URL throws InvalidOperationException before any request, so it is not wrapped
        // in MailSendException.
        if (string.IsNullOrEmpty(url))
        {
            throw new InvalidOperationException("Mail url not set.");
        }

        var exceptions = new List<Exception>();
        var successfullySentTo = new List<MailAddress>();
        try
        {
            using var client = _httpClientFactory.CreateClient();
            foreach (var (webMail, mailAddresses) in mail.CreateWebMails())
            {
                try
                {
                    var jsonString = JsonConvert.SerializeObject(webMail, JsonSettings.Default);
                    using var response = await client.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, MediaTypes.ApplicationJson),
                            cancellationToken)
                        .ConfigureAwait(false);
                    // A non-success status counts as a failure for the batch, and its addresses
                    // are not added as sent.
                    response.EnsureSuccessStatusCode();
                    successfullySentTo.AddRange(mailAddresses);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                    // Batches after the failed one are never attempted, so their addresses are
                    // neither sent nor listed.
                    if (throwOnFirstError)
                        break;
                }
            }
        }
        catch (Exception e)
        {
            // This catches failures outside a single POST, such as creating the client or an
            // attachment read while batches are enumerated. Those failures end the loop.
            exceptions.Add(e);
        }

        // Cancellation also lands here as a MailSendException, because the catches above take
        // every exception type.
        if (exceptions.Any())
            throw new MailSendException(exceptions, successfullySentTo);
    }
}
