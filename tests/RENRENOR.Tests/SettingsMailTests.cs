/*
 * Tests that AppSettingsService settings written by Save are read back by Load after its cache is
 * cleared, and how some values come back changed. It also tests PaymentOrderMailer against a port
 * where a connection is refused and against an SMTP helper server that writes each received mail
 * as an .eml file.
 */
using System.Reflection;
using RENRENOR.Infrastructure.PaymentOrders;
using RENRENOR.Infrastructure.Settings;
using Xunit;

namespace RENRENOR.Tests;

public class SettingsMailTests
{
    [Fact]
    public void Settings_survive_a_restart_normalized_and_with_the_passwords_recoverable()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var saved = new AppSettings
        {
            SagaRootPath = "  /srv/saga/ ", BackupStaleDays = 10, ModuleCloneEnabled = true,
            MailSmtpHost = "localhost", MailSmtpPort = 2525,
            MailSmtpPasswordProtected = AppSettingsService.ProtectSecret("parolă-smtp"),
        };
        AppSettingsService.Save(saved);
        // A new process: drop the cached instance so Load reads the file.
        typeof(AppSettingsService).GetField("_cached", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

        var loaded = AppSettingsService.Load();

        Assert.NotSame(saved, loaded);
        Assert.True(File.Exists(Path.Combine(home, "RENRENOR", "app-settings.json")));
        Assert.Equal("/srv/saga", loaded.SagaRootPath);
        Assert.Equal(15, loaded.BackupStaleDays);
        Assert.True(loaded.ModuleCloneEnabled);
        Assert.Equal(2525, loaded.MailSmtpPort);
        Assert.DoesNotContain("parolă", loaded.MailSmtpPasswordProtected);
        Assert.Equal("parolă-smtp", AppSettingsService.UnprotectSecret(loaded.MailSmtpPasswordProtected));
        // A value that is not Base64 unprotects to "" instead of throwing.
        Assert.Equal("", AppSettingsService.UnprotectSecret("not base64!"));
    }

    [Fact]
    public async Task The_mail_server_test_fails_cleanly_where_nothing_listens()
    {
        // A freshly picked free port gets a refused connection. Describe must turn that exception
        // into "conexiune refuzată".
        var options = new PaymentOrderMailOptions("127.0.0.1", StubProcess.FreePort(), "", "", "a@b.ro", false, "none");

        var ex = await Assert.ThrowsAnyAsync<Exception>(() => PaymentOrderMailer.TestConnectionAsync(options));

        Assert.Contains("conexiune refuzată", PaymentOrderMailer.Describe(ex));
    }

    [Fact]
    public async Task A_payment_order_mail_arrives_at_the_smtp_server_with_its_pdf()
    {
        var folder = Directory.CreateTempSubdirectory("renrenor-mail-").FullName;
        // The helper server writes each mail it receives as an .eml file in the folder.
        using var smtp = new StubProcess("smtp/smtp_stub.py", folder);
        var options = new PaymentOrderMailOptions("localhost", smtp.Port, "", "", "birou@firma.ro", true, "none");

        // 220 is the SMTP greeting code of a ready server.
        Assert.StartsWith("220", await PaymentOrderMailer.TestConnectionAsync(options));
        await PaymentOrderMailer.SendAsync(options, "client@exemplu.ro; contabil@exemplu.ro", "OP nr. 12",
            "Vă transmitem documentul în atașament.", "%PDF-1.4 ordin"u8.ToArray(), "OP_12.pdf");

        var mail = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
        // Recipients separated by "; " reach the server as separate envelope addresses, listed
        // with commas.
        Assert.Contains("X-Envelope-To: client@exemplu.ro, contabil@exemplu.ro", mail);
        Assert.Contains("OP nr. 12", mail);
        Assert.Contains("OP_12.pdf", mail);
        // The PDF bytes appear Base64-encoded in the mail body as the attachment.
        Assert.Contains(Convert.ToBase64String("%PDF-1.4 ordin"u8.ToArray()), mail);
    }
}
