/*
 * Sends a payment document (PDF attachment) by e-mail through the SMTP server from the settings,
 * with System.Net.Mail, and checks that the configured server answers as an SMTP server (the
 * settings page's "Testează serverul"). Describe turns the errors of both into a short Romanian
 * text for the status lines. Security "ssl" means TLS from the first byte (port 465), "tls" means
 * STARTTLS after the greeting, "none" a plain connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RENRENOR.Infrastructure.PaymentOrders;

/// <summary>Mail server settings as the settings page holds them; Password is in clear.</summary>
public sealed record PaymentOrderMailOptions(
    string Host, int Port, string Username, string Password, string From, bool UseSsl, string Security)
{
    /// <summary>STARTTLS is asked for only when the SSL switch is on and the security is "tls".</summary>
    public bool UseStartTls => UseSsl && !string.Equals(Security, "none", StringComparison.OrdinalIgnoreCase)
                               && !string.Equals(Security, "ssl", StringComparison.OrdinalIgnoreCase);
    public bool UseImplicitTls => UseSsl && string.Equals(Security, "ssl", StringComparison.OrdinalIgnoreCase);
}

public static class PaymentOrderMailer
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Sends one message with the PDF attached. Several recipients may be given, separated by
    /// ',' or ';'. The sender is MailFrom, or the SMTP user when MailFrom is blank.
    /// </summary>
    public static async Task SendAsync(PaymentOrderMailOptions options, string to, string subject, string body,
        byte[] pdf, string fileName, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(options.Host))
            throw new InvalidOperationException("Serverul SMTP nu este configurat (Setări → E-mail).");
        if (options.UseImplicitTls)
            throw new NotSupportedException("Conexiunea SSL directă (port 465) nu este suportată; folosește TLS (STARTTLS, port 587).");
        var from = string.IsNullOrWhiteSpace(options.From) ? options.Username : options.From;
        if (string.IsNullOrWhiteSpace(from))
            throw new InvalidOperationException("Adresa expeditorului lipsește (Setări → E-mail).");

        using var message = new MailMessage
        {
            From = new MailAddress(from.Trim()),
            Subject = subject ?? "",
            Body = body ?? "",
            SubjectEncoding = Encoding.UTF8,
            BodyEncoding = Encoding.UTF8,
        };
        foreach (var address in (to ?? "").Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            message.To.Add(address);
        if (message.To.Count == 0)
            throw new InvalidOperationException("Destinatarul lipsește.");
        message.Attachments.Add(new Attachment(new MemoryStream(pdf ?? []), fileName, "application/pdf"));

        using var client = new SmtpClient(options.Host.Trim(), options.Port)
        {
            EnableSsl = options.UseStartTls,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            Timeout = (int)Timeout.TotalMilliseconds,
        };
        if (!string.IsNullOrWhiteSpace(options.Username))
            client.Credentials = new NetworkCredential(options.Username.Trim(), options.Password ?? "");
        await client.SendMailAsync(message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Connects to the server (over TLS when security is "ssl"), reads the greeting, which must be
    /// a 220 reply, says QUIT and returns the greeting. Any failure is thrown for Describe.
    /// </summary>
    public static async Task<string> TestConnectionAsync(PaymentOrderMailOptions options, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(options.Host))
            throw new InvalidOperationException("Serverul SMTP nu este configurat.");
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(Timeout);
        using var tcp = new TcpClient();
        await tcp.ConnectAsync(options.Host.Trim(), options.Port, cts.Token).ConfigureAwait(false);
        Stream stream = tcp.GetStream();
        if (options.UseImplicitTls)
        {
            var ssl = new SslStream(stream);
            await ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = options.Host.Trim() }, cts.Token).ConfigureAwait(false);
            stream = ssl;
        }
        using var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, leaveOpen: true);
        var greeting = await reader.ReadLineAsync(cts.Token).ConfigureAwait(false);
        if (greeting is null || !greeting.StartsWith("220", StringComparison.Ordinal))
            throw new SmtpException("Serverul nu a răspuns ca un server SMTP: " + (greeting ?? "(fără răspuns)"));
        await stream.WriteAsync(Encoding.ASCII.GetBytes("QUIT\r\n"), cts.Token).ConfigureAwait(false);
        await stream.DisposeAsync().ConfigureAwait(false);
        return greeting;
    }

    /// <summary>Short Romanian description of a mail error, for the status lines.</summary>
    public static string Describe(Exception ex)
    {
        // SmtpClient wraps the socket and TLS failures; the inner one says what went wrong.
        var e = ex;
        for (var inner = ex; inner is not null; inner = inner.InnerException)
            if (inner is SocketException or AuthenticationException) { e = inner; break; }
        return e switch
        {
            SocketException { SocketErrorCode: SocketError.ConnectionRefused } => "conexiune refuzată (nu ascultă niciun server pe portul dat).",
            SocketException { SocketErrorCode: SocketError.HostNotFound or SocketError.NoData } => "serverul SMTP nu a fost găsit (verifică numele).",
            SocketException { SocketErrorCode: SocketError.TimedOut } or OperationCanceledException or TimeoutException
                => "serverul nu a răspuns la timp.",
            SocketException s => "eroare de rețea: " + s.Message,
            AuthenticationException => "conexiunea securizată (TLS) a eșuat: " + e.Message,
            SmtpException { StatusCode: SmtpStatusCode.MustIssueStartTlsFirst } => "serverul cere TLS (activează TLS în setări).",
            SmtpException { StatusCode: SmtpStatusCode.ClientNotPermitted } s => "autentificare respinsă de server: " + s.Message,
            SmtpException { StatusCode: SmtpStatusCode.MailboxUnavailable } s => "adresa destinatarului a fost refuzată: " + s.Message,
            FormatException => "adresă de e-mail invalidă.",
            _ => e.Message,
        };
    }
}
