/*
 * Holds SMTP settings and admin recipient lists, opens MailKit connections and builds MimeKit
 * messages with them. One of the Init overloads fills the settings once, because each returns
 * early when SmtpServer is already set. OurGetSmtpClient then connects with those settings,
 * OurCreateMailMessage adds sender, Bcc and reply-to, and SendToAdmin combines the two for
 * messages to the admin list. ProcessImages and AddImgs work as a pair: the first moves data-URI
 * images out of HTML into InLineImg entries and points the tags at cid references, and the second
 * turns those entries into inline MIME parts.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using static CydaRio.Convert;

namespace CydaRio;

public class Email
{
    public string SmtpServer { get; set; }
    /// <summary>
    /// Port used when Init is never called, or when the nullable Init overload receives null for
    /// it.
    /// </summary>
    public int SmtpPort { get; set; } = 25;
    /// <summary>
    /// When true, the connection is upgraded with STARTTLS on SmtpPort; when false, it stays
    /// unencrypted. It is set only through Init.
    /// </summary>
    bool EnableSSL { get; set; }
    public bool UseDefaultUser { get; set; }
    public string SmtpUser { get; set; }
    /// <summary>
    /// Write-only from outside; only OurGetSmtpClient reads it, when it authenticates.
    /// </summary>
    public string SmtpPassword { private get; set; }

    public MailboxAddress FromAddress { get; set; }
    public MailboxAddress ReplyToAddress { get; set; }

    /// <summary>
    /// Filled by SplitAddresses during Init. Every address becomes a To recipient in SendToAdmin,
    /// and the first one is the fallback sender when FromAddress is null.
    /// </summary>
    public List<MailboxAddress> AdminEmails { get; } = [];
    /// <summary>
    /// Every address here goes into the Bcc of each message built by OurCreateMailMessage.
    /// </summary>
    public List<MailboxAddress> AdminBCC { get; } = [];

    /// <summary>
    /// Shared instance. Init only works while SmtpServer is null, so the first Init call that sets
    /// a server decides these settings for the process.
    /// </summary>
    public static Email Default = new Email();

    /// <summary>
    /// One inline image taken from a data URI by ProcessImages. Content holds the text after the
    /// comma of the URI, and contentID is both the MIME Content-Id and the name after "cid:" in the
    /// rewritten HTML.
    /// </summary>
    public class InLineImg
    {
        public string contentID;
        public TransferEncoding TransferEncoding;
        public string Charset;
        public string MimeType = "";
        public string Content = "";
    }

    /// <summary>
    /// A null server means the instance is not set up yet. An empty string counts as set, so Init
    /// is then skipped, while OurGetSmtpClient still rejects it.
    /// </summary>
    public bool NeedInit() => SmtpServer == null;

    /// <summary>
    /// Sets up a connection without login settings: SmtpUser is left as it is, so OurGetSmtpClient
    /// skips authentication unless a user was set earlier. Addresses are appended to the lists, not
    /// put in place of earlier ones.
    /// </summary>
    public void Init(string host, int port25, bool enableSSL, string adminEmails, string bCCEmails)
    {
        if (!NeedInit())
            return;
        SmtpServer = host;
        SmtpPort = port25;
        EnableSSL = enableSSL;
        SplitAddresses(adminEmails, AdminEmails);
        SplitAddresses(bCCEmails, AdminBCC);
        UseDefaultUser = true;
    }

    public void Init(string host, int port25, bool enableSSL, string userName, string password, string adminEmails, string bCCEmails)
    {
        if (!NeedInit())
            return;
        SmtpServer = host;
        SmtpPort = port25;
        EnableSSL = enableSSL;
        SmtpUser = userName;
        SmtpPassword = password;
        SplitAddresses(adminEmails, AdminEmails);
        SplitAddresses(bCCEmails, AdminBCC);
        UseDefaultUser = false;
    }

    /// <summary>
    /// Variant for nullable stored settings: a null port falls back to 25, and any nonzero int
    /// means true for SSL and for the default user. From and Reply-To are set only when an address
    /// is given; the names may be null.
    /// </summary>
    public void Init(string host, int? port25, int? enableSSL, int? useDefaultUser, string userName, string password, string senderEmail, string senderName, string adminEmails, string bCCEmails, string replytoEmail, string replyToName)
    {
        if (!NeedInit())
            return;
        SmtpServer = host;
        SmtpPort = port25 ?? 25;
        EnableSSL = (enableSSL ?? 0) != 0;
        UseDefaultUser = (useDefaultUser ?? 0) != 0;
        SmtpUser = userName;
        SmtpPassword = password;
        if (!string.IsNullOrWhiteSpace(senderEmail))
            FromAddress = new MailboxAddress(senderName, senderEmail);
        SplitAddresses(adminEmails, AdminEmails);
        SplitAddresses(bCCEmails, AdminBCC);
        if (!string.IsNullOrWhiteSpace(replytoEmail))
            ReplyToAddress = new MailboxAddress(replyToName, replytoEmail);
    }

    /// <summary>
    /// Opens its own connection, sends through the overload below and closes it with
    /// Disconnect(true). The using statement disposes the client even when sending throws.
    /// </summary>
    public bool SendToAdmin(string Subject, string Body, bool ishtml, bool ExceptionIfMissingData = false)
    {
        using var client = OurGetSmtpClient();
        SendToAdmin(client, Subject, Body, ishtml, ExceptionIfMissingData);
        client.Disconnect(true);
        return true;
    }

    /// <summary>
    /// Sends one message to all AdminEmails over a client that is already connected; the caller
    /// keeps that client and closes it. With no admin addresses, it throws when
    /// ExceptionIfMissingData is set and otherwise returns false without sending.
    /// </summary>
    public bool SendToAdmin(SmtpClient smtp, string Subject, string Body, bool ishtml, bool ExceptionIfMissingData = false)
    {
        if (ExceptionIfMissingData && AdminEmails.Count == 0)
            throw new ApplicationException("No AdminEmails!");
        if (AdminEmails.Count == 0)
            return false;

        var message = OurCreateMailMessage();
        foreach (var y in AdminEmails)
            message.To.Add(y);
        message.Subject = Subject;
        message.Body = OurCreateBody(ishtml, Body);
        smtp.Send(message);
        return true;
    }

    /// <summary>
    /// Sends the message as given: unlike SendToAdmin, it adds no sender, Bcc or reply-to from
    /// these settings.
    /// </summary>
    public void Send(MimeMessage mail)
    {
        using var client = OurGetSmtpClient();
        client.Send(mail);
        client.Disconnect(true);
    }

    /// <summary>
    /// Throws before any network work if no server is set. The returned client is connected, and
    /// logged in when SmtpUser is non-empty; the caller owns it and must disconnect and dispose it.
    /// </summary>
    public SmtpClient OurGetSmtpClient()
    {
        if (string.IsNullOrWhiteSpace(SmtpServer))
            throw new ApplicationException("No SMTP Server!");

        var smtp = new SmtpClient();
        if (EnableSSL)
            smtp.Connect(SmtpServer, SmtpPort, SecureSocketOptions.StartTls);
        else
            smtp.Connect(SmtpServer, SmtpPort, SecureSocketOptions.None);
        if (!string.IsNullOrEmpty(SmtpUser))
            smtp.Authenticate(SmtpUser, SmtpPassword);
        return smtp;
    }

    /// <summary>
    /// The sender is FromAddress, or the first admin address when none is set; with neither, From
    /// stays empty. Recipients and subject are left to the caller.
    /// </summary>
    public MimeMessage OurCreateMailMessage()
    {
        MimeMessage emailMessage = new MimeMessage();

        if (FromAddress != null)
            emailMessage.From.Add(FromAddress);
        else if (AdminEmails.Count > 0)
            emailMessage.From.Add(AdminEmails[0]);

        foreach (var y in AdminBCC)
            emailMessage.Bcc.Add(y);

        if (ReplyToAddress != null)
            emailMessage.ReplyTo.Add(ReplyToAddress);

        return emailMessage;
    }

    public static TextPart OurCreateBody(bool isHtml, string text)
    {
        TextPart bodyPart;
        if (isHtml)
            bodyPart = new TextPart("html");
        else
            bodyPart = new TextPart("plain");

        bodyPart.Text = text ?? "";
        return bodyPart;
    }

    /// <summary>
    /// Builds a base64 attachment from a file on disk. With ContentType null, the type comes from
    /// FileName2MimeType applied to Name. Name is also the file name shown to the recipient,
    /// independent of FullFileName.
    /// </summary>
    public static MimePart OurCreateAttachment(string FullFileName, string ContentType, string Name)
    {
        if (ContentType == null)
            ContentType = FileName2MimeType(Name);
        MimePart attachment = new MimePart(MimeKit.ContentType.Parse(ContentType))
        {
            Content = new MimeContent(File.OpenRead(FullFileName), ContentEncoding.Default)
        };
        attachment.ContentDisposition = new MimeKit.ContentDisposition(MimeKit.ContentDisposition.Attachment);
        attachment.ContentTransferEncoding = ContentEncoding.Base64;
        attachment.FileName = Name;
        return attachment;
    }

    /// <summary>
    /// Appends one MailboxAddress per non-empty piece, using the piece as both display name and
    /// address. Pieces are not trimmed, so spaces next to separators stay in them. Null or
    /// whitespace input adds nothing.
    /// </summary>
    public static void SplitAddresses(string addresses, List<MailboxAddress> l)
    {
        if (string.IsNullOrWhiteSpace(addresses))
            return;
        foreach (var y in addresses.Split(LIST_SEPARATORS))
        {
            if (!string.IsNullOrEmpty(y))
                l.Add(new MailboxAddress(y, y));
        }
    }

    public static List<MailboxAddress> SplitAddresses(string addresses)
    {
        var r = new List<MailboxAddress>();
        SplitAddresses(addresses, r);
        return r;
    }

    /// <summary>
    /// Each image becomes an inline base64 part with its Content-Id; the image data is decoded here
    /// from Content and encoded again when the message is written. An image whose TransferEncoding
    /// is not Base64 throws, and images handled before it stay in the multipart.
    /// </summary>
    public static void AddImgs(List<InLineImg> imgs, Multipart multipart)
    {
        foreach (var img in imgs)
        {
            var contentType = MimeKit.ContentType.Parse(img.MimeType);
            if (img.Charset != null)
                contentType.Charset = img.Charset;
            var imagePart = new MimePart(contentType);
            imagePart.ContentId = img.contentID;
            imagePart.ContentDisposition = new MimeKit.ContentDisposition(MimeKit.ContentDisposition.Inline);
            imagePart.ContentTransferEncoding = ContentEncoding.Base64;
            if (img.TransferEncoding == TransferEncoding.Base64)
            {
                var stream = new MemoryStream(System.Convert.FromBase64String(img.Content));
                imagePart.Content = new MimeContent(stream, ContentEncoding.Default);
            }
            else
                throw new ApplicationException("Unknown transferEncoding: " + img.TransferEncoding.ToString());
            multipart.Add(imagePart);
        }
    }

    /// <summary>
    /// Walks every &lt;img ...&gt; tag. When its src holds a data URI, the image is moved into Imgs
    /// and the src becomes cid:inlineImageN, numbered from 1 within this call. Example:
    /// src="data:image/png;base64,AAAA" gives MimeType image/png, TransferEncoding Base64 and
    /// Content AAAA, and the tag then reads src="cid:inlineImage1". Imgs must already exist,
    /// because the method only adds to it.
    /// </summary>
    public static void ProcessImages(ref string html, ref List<InLineImg> Imgs)
    {
        int imgNo = 1;
        int pos = 0;
        while (pos < html.Length)
        {
            int imgStart = html.IndexOf("<img", pos);
            if (imgStart < 0)
                break;
            int imgEnd = html.IndexOf(">", imgStart);
            if (imgEnd < 0)
                break;

            string srcPrefix = "src=\"";
            // The src attribute is searched only between the tag start and its closing '>', so a
            // src from a later tag is never taken for this one.
            int srcStart = html.IndexOf(srcPrefix, imgStart, imgEnd - imgStart);
            if (srcStart >= 0)
            {
                srcStart += srcPrefix.Length;
                int srcEnd = html.IndexOf("\"", srcStart, imgEnd - srcStart);
                if (srcEnd >= 0)
                {
                    string dataPrefix = "data:";
                    if (html.Substring(srcStart, dataPrefix.Length) == dataPrefix)
                    {
                        int headerStart = srcStart + dataPrefix.Length;
                        int comma = html.IndexOf(",", headerStart, imgEnd - headerStart);
                        if (comma >= 0)
                        {
                            // The part before the comma is split on ';'. The first item is the
                            // MIME type, and later items may set base64 or a charset. A header
                            // without a base64 item leaves TransferEncoding at the enum default,
                            // which AddImgs rejects.
                            string[] header = html.Substring(headerStart, comma - headerStart).Split(";", StringSplitOptions.None);
                            if (header.Length != 0)
                            {
                                var img = new InLineImg();
                                img.contentID = "inlineImage" + imgNo.ToString();
                                img.Content = html.Substring(comma + 1, srcEnd - comma - 1);
                                img.MimeType = header[0];
                                foreach (var item in header)
                                {
                                    if (item.StartsWith("base64"))
                                        img.TransferEncoding = TransferEncoding.Base64;
                                    else if (item.StartsWith("charset="))
                                        img.Charset = item.Substring("charset=".Length);
                                }
                                Imgs.Add(img);
                                string cidPrefix = "cid:";
                                html = html.Substring(0, srcStart) + cidPrefix + img.contentID + html.Substring(srcEnd);
                                // Shifts imgEnd by the change in length so it still points at this
                                // tag's '>'. In the example above, the 26-character src value
                                // becomes 16 characters, so imgEnd moves back by 10.
                                imgEnd = imgEnd - (srcEnd - srcStart) + cidPrefix.Length + img.contentID.Length;
                                imgNo++;
                            }
                        }
                    }
                }
            }
            // The next search starts at this tag's '>'. Tags without a data URI are left
            // unchanged.
            pos = imgEnd;
        }
    }
}
