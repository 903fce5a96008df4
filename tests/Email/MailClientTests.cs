using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using dalnetix;
using prileto_quad_email;
using Xunit;

namespace QuadClient.Tests.Email
{
    // Receiving the mail of an account through the e-mail quad's CMailClient, as the scan threads of CEmailAccountList
    // call it, from the dovecot that .ci/run starts (tests/Email/dovecot.conf: IMAP 10143, POP3 10110, password "secret").
    public class MailClientTests
    {
        // CEmailAccount holds its row (CAccountFrame, a WPF Canvas): WpfShim lets the class load. The row is not used here.
        static MailClientTests() { WpfShim.Init(); }

        // A mailbox of its own for a test, its inbox filled over IMAP.
        static string Mailbox(params MimeMessage[] _mails)
        {
            // A fresh user name on every call (10 hex digits of a new Guid), so no test sees
            // another's mail.
            string user = "t" + Guid.NewGuid().ToString("N").Substring(0, 10);
            using (ImapClient imap = new ImapClient())
            {
                imap.Connect("127.0.0.1", 10143, SecureSocketOptions.None);
                imap.Authenticate(user, "secret");
                foreach (MimeMessage mail in _mails)
                    imap.Inbox.Append(mail, mail.Subject.StartsWith("seen") ? MessageFlags.Seen : MessageFlags.None);
                imap.Disconnect(true);
            }
            return user;
        }

        static int OnServer(string _user)
        {
            using (ImapClient imap = new ImapClient())
            {
                imap.Connect("127.0.0.1", 10143, SecureSocketOptions.None);
                imap.Authenticate(_user, "secret");
                // The inbox is opened read-only, so counting leaves the messages' flags as they
                // are.
                imap.Inbox.Open(FolderAccess.ReadOnly);
                return imap.Inbox.Count;
            }
        }

        static MimeMessage Mail(string _subject, string _text, string _html = null, bool _attachment = false)
        {
            BodyBuilder body = new BodyBuilder { TextBody = _text, HtmlBody = _html };
            // The attachment is what makes HasAttachment true for this mail.
            if (_attachment) body.Attachments.Add("plan.txt", Encoding.ASCII.GetBytes("x"));
            MimeMessage mail = new MimeMessage { Subject = _subject, Body = body.ToMessageBody() };
            mail.From.Add(new MailboxAddress("Anna", "anna@example.org"));
            mail.To.Add(new MailboxAddress("", "quad@example.org"));
            return mail;
        }

        static XmlReader Element(string _xml)
        {
            XmlReader xml = XmlReader.Create(new StringReader(_xml));
            // The reader is moved onto the account element before it is handed to the account.
            xml.MoveToContent();
            return xml;
        }

        // The account as the quad makes it: its project data (config plug-in) and its user data (password, options).
        static CEmailAccount Account(string _user, string _protocol, string _port, string _userdef)
        {
            CEmailAccount acc = new CEmailAccount();
            acc.onProjectData(Element("<account accountname=\"Home\" protocol=\"" + _protocol + "\" server=\"127.0.0.1\" port=\"" + _port + "\" ssl=\"false\" login=\"" + _user + "\"/>"));
            acc.onUserDefData(Element("<account accountname=\"Home\" pin=\"\" state=\"active\" " + _userdef + "/>"), false);
            return acc;
        }

        [Fact]
        public void ProjectAccountWithoutPortsGetsTheStandardPortsOfItsProtocolAndSsl()
        {
            List<string> ports = new List<string>();
            // Example: POP3 gives 110/25, POP3 with ssl and smtp_ssl gives 995/465, and IMAP gives
            // 143/25 or 993/25. SMTP moves to 465 only with smtp_ssl.
            foreach (string server in new[] { "protocol=\"POP3\"", "protocol=\"POP3\" ssl=\"true\" smtp_ssl=\"true\"", "protocol=\"IMAP\"", "protocol=\"IMAP\" ssl=\"true\"" })
            {
                CEmailAccount acc = new CEmailAccount();
                acc.onProjectData(Element("<account accountname=\"Home\" server=\"127.0.0.1\" login=\"u\" " + server + "/>"));
                ports.Add(acc.Port + "/" + acc.SMTPPort);
            }
            Assert.Equal(new[] { "110/25", "995/465", "143/25", "993/25" }, ports);
        }

        // One scan as CEmailAccountList runs it (the account locked first); the callbacks it made, in order.
        static string Receive(CEmailAccount _acc)
        {
            List<string> calls = new List<string>();
            // ReceiveMail must always release the lock. The wrong-password test proves this on a
            // failed connection too.
            _acc.Lock = true;
            // "before" and "after" come on every scan. "new" comes only when something changed:
            // new mail, a deletion, or a failed connection.
            new CMailClient().ReceiveMail(_acc, a => calls.Add("new"), a => calls.Add("before"), a => calls.Add("after"));
            Assert.False(_acc.Lock);
            return string.Join(",", calls);
        }

        [Fact]
        public void Imap_NewMailIsFlagged_ASecondCheckBringsNothing_ADeletedMailGoesOnTheServer()
        {
            string user = Mailbox(Mail("seen before", "old"), Mail("Invoice", "Dear customer", null, true));
            CEmailAccount acc = Account(user, "IMAP", "10143", "password=\"secret\"");

            Assert.Equal("before,new,after", Receive(acc));
            Assert.False(acc.lastConnectionFailed);
            Assert.True(acc.HasNewMail());
            Assert.Equal(2, acc.CountTotalMail());
            Assert.Equal(1, acc.CountNewMail());
            CEmailItem invoice = acc.GetEmailAt(0);            // the newest on top
            Assert.Equal(new object[] { "Invoice", "Dear customer", "Anna", true, true },
                new object[] { invoice.Subject, invoice.Body.Trim(), invoice.Sender, invoice.IsNewEmail, invoice.HasAttachment });
            Assert.Equal("Invoice", acc.getDisplayList()[0].myText1);
            DateTime incoming = acc.LastIncoming;

            // A second scan finds nothing new, so LastIncoming keeps the time of the first one.
            Assert.Equal("before,after", Receive(acc));
            Assert.Equal(2, acc.CountTotalMail());
            Assert.Equal(incoming, acc.LastIncoming);

            // The flag alone changes nothing. The deletion reaches the server on the next scan.
            invoice.DeleteFlag = true;                          // deleted in the mail reader
            Assert.Equal("before,new,after", Receive(acc));
            Assert.Equal(new[] { "seen before" }, acc.myItemList.ConvertAll(m => m.Subject));
            Assert.Equal(1, OnServer(user));
        }

        [Fact]
        public void Pop3_RemoveFromServer_TheAccountKeepsWhatItReceived()
        {
            string user = Mailbox(Mail("Hello", null, "<p>Hi <b>Anna</b></p><p>Bye</p>"), Mail("seen too", "text"));
            CEmailAccount acc = Account(user, "POP3", "10110", "password=\"secret\" remove_from_server=\"true\"");

            Assert.Equal("before,new,after", Receive(acc));
            Assert.Equal(2, acc.CountNewMail());               // POP3 knows no seen flag: what the account did not hold is new
            CEmailItem hello = acc.myItemList.Find(m => m.Subject == "Hello");
            Assert.Equal("Hi Anna\nBye", hello.Body);           // an HTML-only mail's text for the reader
            Assert.NotNull(hello.HtmlBody);
            Assert.Equal(0, OnServer(user));

            // The mails are gone from the server, but the account keeps the ones it already
            // received.
            Assert.Equal("before,after", Receive(acc));
            Assert.Equal(2, acc.CountTotalMail());
        }

        [Fact]
        public void WrongPassword_TheAccountShowsNoConnection()
        {
            string user = Mailbox(Mail("Hello", "text"));
            CEmailAccount acc = Account(user, "POP3", "10110", "password=\"wrong\"");

            Assert.Equal("before,new,after", Receive(acc));     // the account's row changes to "#no_connect"
            Assert.True(acc.lastConnectionFailed);
            // A failed login adds no items and leaves the mail on the server.
            Assert.Empty(acc.myItemList);
            Assert.False(acc.HasNewMail());
            Assert.Equal(1, OnServer(user));
        }

        [Fact]
        public void ScanAll_ReceivesTheActiveAccounts_AndBroadcastsTheMailStatus()
        {
            List<string> sent = new List<string>();
            CQuadEnvironment._item.cbSendBroadcast = (_msg, _value) => sent.Add(_msg + "=" + _value);
            CEmailAccountList accounts = new CEmailAccountList();
            accounts.myItemList.Add(Account(Mailbox(Mail("Hello", "text")), "IMAP", "10143", "password=\"secret\""));
            accounts.myItemList.Add(Account(Mailbox(Mail("Hello", "text")), "POP3", "10110", "password=\"secret\""));
            // An inactive account is not scanned: its mailbox holds one mail, but the account
            // holds none.
            accounts.myItemList[1].Active = false;

            accounts.ScanAll(200);                              // run() and the scan timer of CQuadEmail
            // ScanAll scans on its own thread. Without the join, the asserts would race the scan.
            accounts.ScanThread.Join();

            Assert.Equal(new[] { 1, 0 }, new[] { accounts.myItemList[0].CountNewMail(), accounts.myItemList[1].CountTotalMail() });
            // One broadcast, because the active account has new mail.
            Assert.Equal(new[] { "mail.status=on" }, sent);
        }
    }
}
