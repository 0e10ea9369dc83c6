using Autofac;
using Oblatix.CyveTor.Server.Mailing.Web;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Mails through the web-mail service: account mails, and the scheduled e-mail reports checked
/// every quarter hour.
/// </summary>
public class MailingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Not single instances: each send reads the mailing settings of its time.
        builder.RegisterType<WebMailSender>().As<IMailSender>();
        builder.RegisterType<MailUrlBuilder>();
        builder.RegisterType<MailGenerator>().SingleInstance();
        builder.RegisterType<UserAccountMail.UserAccountMail>();
        builder.RegisterType<ReportMailBuilder>();
        builder.RegisterType<ReportsEmailSender>();
        builder.RegisterType<ReportsEmailSenderScheduler>().SingleInstance();
        builder.RegisterType<ReportsEmailSenderStartupService>().As<IStartupService>().SingleInstance();
    }
}
