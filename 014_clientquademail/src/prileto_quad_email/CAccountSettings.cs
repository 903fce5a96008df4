/*
 * Enumerates the two mail server protocols, POP3 and IMAP.
 */
namespace prileto_quad_email
{
    internal enum ServerProtocolType
    {
        POP3,
        IMAP
    }
}
