/*
 * Declares a parameterless callback signature for value-change notifications.
 */
namespace prileto_net
{
    public delegate void DelegateOnValueChanged();
}
