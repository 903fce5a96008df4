using System;

namespace prileto_quad_email
{
    // One received e-mail: an entry of the account's mail list (CEmailAccount.myItemList) and the mail reader's item.
    // CMailClient fills it; the reader marks it read, the user's deletion flags it for deletion on the server.
    class CEmailItem
    {
        public string Uid = "";             // the server's unique id of the mail (POP3 UIDL, IMAP UID)
        public string Subject = "";
        public string Body = "";            // the text shown by the reader
        public string HtmlBody;             // null when the mail has no HTML part
        public string Sender = "";
        public DateTime ReceiveDate;
        /// <summary>
        /// IMAP: set when the server has not marked the mail seen. POP3: set on every mail
        /// received.
        /// </summary>
        public bool IsNewEmail;
        public bool HasAttachment;
        /// <summary>
        /// Synchronize deletes the mail on the server and drops it from the list at the next scan.
        /// </summary>
        public bool DeleteFlag;
    }
}
