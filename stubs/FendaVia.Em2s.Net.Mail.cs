// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Net.Mail namespace (not available as a package; no SMTP server is used).
namespace FendaVia.Em2s.Net.Mail;

public interface ISmtpService { }
public class SmtpService : ISmtpService { }
public class SmtpServiceOptions { }
