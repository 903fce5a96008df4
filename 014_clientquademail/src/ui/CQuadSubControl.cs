/*
 * Declares a callback type that takes an email account.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace prileto_quad_email
{
        internal delegate void DelegateOnAccountEvent( CEmailAccount account );

}
