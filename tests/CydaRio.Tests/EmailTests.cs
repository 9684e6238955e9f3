/*
 * Sends real mail through Email to an SMTP server in the same process and checks what arrives.
 * SmtpServerFixture picks a free loopback port, starts the server in the background and waits
 * until it accepts connections; its Store parses every message and keeps it with the envelope
 * recipients. xUnit shares one fixture across EmailTests, so each test reads its own message
 * through Last right after sending, and Dispose stops the server by cancelling its token.
 */
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using MimeKit;
using SmtpServer;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace CydaRio.Tests;

/// <summary>A real SMTP server on 127.0.0.1 and a free port, keeping what it receives.</summary>
public sealed class SmtpServerFixture : IDisposable
{
    public readonly int Port;
    public readonly List<(MimeMessage Message, List<string> Recipients)> Received = [];
    private readonly CancellationTokenSource stop = new();

    public SmtpServerFixture()
    {
        // Port 0 lets the system choose a free port; the listener serves only to learn its number
        // and is stopped so the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var options = new SmtpServerOptionsBuilder().ServerName("localhost")
            .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, Port))).Build();
        var services = new ServiceProvider();
        services.Add(new Store(this));
        // StartAsync is not awaited; the loop below tries to connect up to 100 times, 50 ms apart,
        // until the server answers.
        _ = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
        for (int i = 0; i < 100; i++)
        {
            try { using var c = new TcpClient("127.0.0.1", Port); break; }
            catch (SocketException) { Thread.Sleep(50); }
        }
    }

    private class Store(SmtpServerFixture server) : MessageStore
    {
        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            // SaveAsync runs on server threads, so the list is locked here and in Last; recipients
            // come from the SMTP envelope, so Bcc addresses appear here though not in the headers.
            lock (server.Received)
                server.Received.Add((MimeMessage.Load(new MemoryStream(buffer.ToArray())), transaction.To.Select(m => m.User + "@" + m.Host).ToList()));
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    public (MimeMessage Message, List<string> Recipients) Last() { lock (Received) return Received[^1]; }

    public void Dispose() => stop.Cancel();
}

public class EmailTests(SmtpServerFixture server) : IClassFixture<SmtpServerFixture>
{
    [Fact]
    public void SendToAdminReachesTheAdminsAndBcc()
    {
        var e = new Email();
        // Admin addresses are split on ';'; the first is the sender, and the Bcc address is
        // reached only through the envelope.
        e.Init("127.0.0.1", server.Port, false, "admin1@x.test;admin2@x.test", "bcc@x.test");
        Assert.True(e.SendToAdmin("Report", "<b>Done</b>", true));

        var (m, to) = server.Last();
        Assert.Equal(["admin1@x.test", "admin2@x.test", "bcc@x.test"], to.Order());
        Assert.Equal(["admin1@x.test", "admin2@x.test"], m.To.Mailboxes.Select(a => a.Address));
        Assert.Equal("admin1@x.test", m.From.Mailboxes.Single().Address);
        Assert.Empty(m.ReplyTo);
        Assert.Equal("Report", m.Subject);
        Assert.Equal("<b>Done</b>", m.HtmlBody);

        var e2 = new Email();
        // This overload also sets sender name and address and a Reply-To; an empty Bcc adds no
        // recipient, and false sends plain text.
        e2.Init("127.0.0.1", server.Port, 0, 0, null, null, "app@x.test", "App", "admin@x.test", "", "help@x.test", "Help");
        e2.SendToAdmin("Plain", "text", false);
        (m, to) = server.Last();
        Assert.Equal(["admin@x.test"], to);
        Assert.Equal("\"App\" <app@x.test>", m.From.ToString());
        Assert.Equal("\"Help\" <help@x.test>", m.ReplyTo.ToString());
        Assert.Equal("text", m.TextBody);
    }

    [Fact]
    public void SendsAMessageWithInlineImagesAndAnAttachment()
    {
        var e = new Email();
        e.Init("127.0.0.1", server.Port, false, "admin@x.test", "");
        var msg = e.OurCreateMailMessage();
        msg.To.Add(MailboxAddress.Parse("user@x.test"));
        msg.Subject = "Images";

        string html = "<p><img src=\"data:image/png;base64,AQID\"> and <img alt=\"b\" src=\"data:image/png;base64,BAUG\"></p>";
        var imgs = new List<Email.InLineImg>();
        // ProcessImages swaps each data URI for cid:inlineImageN, numbered in order, and collects
        // its payload; AddImgs then adds the payloads to the related part under those content IDs.
        Email.ProcessImages(ref html, ref imgs);
        Assert.Equal("<p><img src=\"cid:inlineImage1\"> and <img alt=\"b\" src=\"cid:inlineImage2\"></p>", html);

        var related = new MultipartRelated { Email.OurCreateBody(true, html) };
        Email.AddImgs(imgs, related);
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "attached text");
        // The third argument names the attachment, and its type follows from the .txt extension of
        // that name.
        msg.Body = new Multipart("mixed") { related, Email.OurCreateAttachment(file, null, "report.txt") };
        e.Send(msg);
        File.Delete(file);

        var (m, to) = server.Last();
        Assert.Equal(["user@x.test"], to);
        Assert.Equal(html, m.HtmlBody);
        var parts = m.BodyParts.OfType<MimePart>().ToList();
        // Undoes the part's transfer encoding so the raw bytes can be compared.
        byte[] Bytes(MimePart p) { var s = new MemoryStream(); p.Content.DecodeTo(s); return s.ToArray(); }
        Assert.Equal([1, 2, 3], Bytes(parts.Single(p => p.ContentId == "inlineImage1")));
        Assert.Equal([4, 5, 6], Bytes(parts.Single(p => p.ContentId == "inlineImage2")));
        var att = m.Attachments.OfType<MimePart>().Single();
        Assert.Equal("report.txt", att.FileName);
        Assert.Equal("text/plain", att.ContentType.MimeType);
        Assert.Equal("attached text", System.Text.Encoding.UTF8.GetString(Bytes(att)));
    }

    [Fact]
    public void GuardsMissingSettingsAndBadImages()
    {
        // Without Init there is no server, so SendToAdmin throws.
        Assert.Equal("No SMTP Server!", Assert.Throws<ApplicationException>(() => new Email().SendToAdmin("s", "b", false)).Message);

        var e = new Email();
        e.Init("127.0.0.1", server.Port, false, "", "");
        int before = server.Received.Count;
        // With no admins SendToAdmin returns false, or throws when its last argument is true;
        // either way nothing is sent.
        using (var client = e.OurGetSmtpClient())
            Assert.False(e.SendToAdmin(client, "s", "b", false));
        Assert.Equal("No AdminEmails!", Assert.Throws<ApplicationException>(() => e.SendToAdmin("s", "b", false, true)).Message);
        Assert.Equal(before, server.Received.Count);

        // A second Init leaves the first settings in place.
        e.Init("other.test", 587, true, "late@x.test", "");
        Assert.Equal("127.0.0.1", e.SmtpServer);
        Assert.Empty(e.AdminEmails);

        // A data URI without ;base64 passes ProcessImages but makes AddImgs throw.
        string html = "<img src=\"data:image/png,AQID\">";
        var imgs = new List<Email.InLineImg>();
        Email.ProcessImages(ref html, ref imgs);
        Assert.StartsWith("Unknown transferEncoding", Assert.Throws<ApplicationException>(() => Email.AddImgs(imgs, new MultipartRelated())).Message);
    }
}
