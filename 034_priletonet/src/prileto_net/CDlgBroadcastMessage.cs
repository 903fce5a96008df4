/*
 * Declares a callback signature taking two strings: a message and a value.
 */
namespace prileto_net
{
    public delegate void DlgBroadcastMessage( string _msg, string _value );
}
