// Stand-in for AfterLogic's MailBee.NET, a commercial mail library that no registry serves. The e-mail quad (014) imports
// five of its namespaces and uses one type: CEmailAccount.MailMessages, a MailMessageCollection made with its parameterless
// constructor and never read. The quad's mail work itself is done with MailKit/MimeKit (014 CMailClient).
using System.Collections.Generic;

namespace MailBee.Mime
{
    // A list of MIME messages.
    public class MailMessageCollection : List<MimeKit.MimeMessage>
    {
        public MailMessageCollection() { }
    }
}

// Namespaces CQuadEmail.cs imports without using a type of them; a namespace exists only with a type in it.
namespace MailBee.ImapMail { internal static class NamespaceImported { } }
namespace MailBee.Pop3Mail { internal static class NamespaceImported { } }
namespace MailBee.SmtpMail { internal static class NamespaceImported { } }
namespace MailBee.Security { internal static class NamespaceImported { } }
