using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;

using dalnetix;

namespace prileto_quad_email
{
    // Receives the mail of one account from its server, POP3 or IMAP as the account says (server, port, SSL, login,
    // password), with MailKit. A mail the account does not hold yet is added to its list as new (IMAP: not seen yet);
    // a mail the user deleted (DeleteFlag) is deleted on the server; with RemoveFromServer every mail received is deleted
    // there and the account keeps it, else the list follows the server. The scan threads of CEmailAccountList call it.
    class CMailClient
    {
        public static bool logEnable = false;       // <logging enable>: each session with a server is written to logPath
        public static string logPath = "email.log";
        public static bool logEmail = false;        // <logging email>: each mail received is logged (date, sender, subject)

        public void ReceiveMail(CEmailAccount acc, DelegateOnAccountEvent onNewMail, DelegateOnAccountEvent onBeforeReceive, DelegateOnAccountEvent onAfterReceive)
        {
            // Holds the previous state, so onNewMail also fires when the connection state flips
            // without any mail changing; the list shows "#no_connect" from it.
            bool failed = acc.lastConnectionFailed, changed = false;
            try
            {
                if (onBeforeReceive != null) onBeforeReceive(acc);

                // The true argument appends to logPath, so all sessions collect in one file.
                IProtocolLogger logger = logEnable ? new ProtocolLogger(logPath, true) : new NullProtocolLogger();
                using (MailService client = acc.Protocol == ServerProtocolType.IMAP ? new ImapClient(logger) : new Pop3Client(logger))
                {
                    // With SSL off there is no encryption at all, not STARTTLS.
                    client.Connect(acc.Server, acc.Port, acc.SSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                    client.Authenticate(acc.Login, acc.Password);
                    changed = client is ImapClient ? ReceiveImap(acc, ((ImapClient)client).Inbox) : ReceivePop3(acc, (Pop3Client)client);
                    // POP3 carries out DeleteMessage only on this QUIT; after an earlier error the
                    // mails stay on the server.
                    client.Disconnect(true);
                }
                acc.lastConnectionFailed = false;
                acc.lastConnection = DateTime.Now;
            }
            catch (Exception e)
            {
                acc.lastConnectionFailed = true;
                CLog.logError("EMAIL", "ReceiveMail " + acc.AccountName + " (" + acc.Server + ":" + acc.Port + "): " + e.Message, null);
            }
            finally
            {
                // Cleared on failure too, else all later scans would skip the account. The
                // callbacks below therefore see it unlocked.
                acc.Lock = false;
            }
            // Exceptions from the callbacks are not caught here.
            if ((changed || failed != acc.lastConnectionFailed) && onNewMail != null) onNewMail(acc);
            if (onAfterReceive != null) onAfterReceive(acc);
        }

        private bool ReceivePop3(CEmailAccount acc, Pop3Client pop3)
        {
            return Synchronize(acc, pop3.GetMessageUids(), i => Item(pop3.GetMessage(i), true), i => pop3.DeleteMessage(i));
        }

        private bool ReceiveImap(CEmailAccount acc, IMailFolder inbox)
        {
            // Read-write access is needed for the Deleted flag and for Expunge.
            inbox.Open(FolderAccess.ReadWrite);
            // Fetches only uids and flags for all mails; a body is fetched only for a mail the
            // account does not hold yet.
            IList<IMessageSummary> mails = inbox.Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags);
            bool changed = Synchronize(acc, mails.Select(m => m.UniqueId.ToString()).ToList(),
                i => Item(inbox.GetMessage(mails[i].UniqueId), !mails[i].Flags.Value.HasFlag(MessageFlags.Seen)),
                i => inbox.AddFlags(mails[i].UniqueId, MessageFlags.Deleted, true));
            // Removes every mail in the inbox flagged Deleted, including ones flagged by other
            // clients.
            inbox.Expunge();
            return changed;
        }

        // Brings the account's list in line with the server's mails (their uids in the server's order, oldest first):
        // new ones are fetched and put on top of the list, deleted ones go. True if the list changed.
        private bool Synchronize(CEmailAccount acc, IList<string> uids, Func<int, CEmailItem> fetch, Action<int> delete)
        {
            int received = 0, removed;
            for (int i = 0; i < uids.Count; i++)
            {
                CEmailItem item;
                // The account object serves as the lock for its mail list here.
                lock (acc) item = acc.myItemList.Find(m => m.Uid == uids[i]);
                if (item == null)
                {
                    item = fetch(i);
                    item.Uid = uids[i];
                    // The server lists oldest first, so new mails end up newest on top: new a, b,
                    // c give c, b, a.
                    lock (acc) acc.myItemList.Insert(0, item);
                    acc.LastUID = item.Uid;
                    received++;
                    if (logEmail) CLog.logInfo("EMAIL", acc.AccountName + ": " + item.ReceiveDate + " " + item.Sender + ": " + item.Subject);
                }
                // With RemoveFromServer, every mail on the server is deleted on each scan, new or
                // not.
                if (item.DeleteFlag || acc.RemoveFromServer) delete(i);
            }
            // User deletions go. Without RemoveFromServer, mails gone from the server go too; with
            // it, the received mails stay.
            lock (acc) removed = acc.myItemList.RemoveAll(m => m.DeleteFlag || (!acc.RemoveFromServer && !uids.Contains(m.Uid)));

            acc.CountLastReceive = received;
            if (received > 0) acc.LastIncoming = DateTime.Now;
            // For example, 2 received and 1 removed gives true.
            return received + removed > 0;
        }

        private static CEmailItem Item(MimeMessage mail, bool isNew)
        {
            MailboxAddress from = mail.From.Mailboxes.FirstOrDefault();
            CEmailItem item = new CEmailItem();
            item.Subject = mail.Subject ?? "";
            item.HtmlBody = mail.HtmlBody;
            // The plain-text part is preferred; a mail with neither part gives "".
            item.Body = mail.TextBody ?? (mail.HtmlBody != null ? Text(mail.HtmlBody) : "");
            // The display name, else the address; empty when From has no mailbox.
            item.Sender = from == null ? "" : (String.IsNullOrEmpty(from.Name) ? from.Address : from.Name);
            item.ReceiveDate = mail.Date.LocalDateTime;
            item.IsNewEmail = isNew;
            item.HasAttachment = mail.Attachments.Any();
            return item;
        }

        // The text of an HTML-only mail for the reader: the HTML's text, a line for each <br> and <p>.
        private static string Text(string html)
        {
            StringBuilder text = new StringBuilder();
            HtmlTokenizer tokenizer = new HtmlTokenizer(new StringReader(html));
            HtmlToken token;
            while (tokenizer.ReadNextToken(out token))
            {
                HtmlTagToken tag = token as HtmlTagToken;
                if (token.Kind == HtmlTokenKind.Data) text.Append(((HtmlDataToken)token).Data);
                else if (tag != null && !tag.IsEndTag && (tag.Id == HtmlTagId.Br || tag.Id == HtmlTagId.P)) text.Append('\n');
            }
            // Trim drops the line break that a leading <p> adds.
            return text.ToString().Trim();
        }
    }
}
