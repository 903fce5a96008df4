/*
 * Client kinds; Pro, NATIVE_TYPE and _SYSTEM are aliases sharing value 1 with ctQuadClient.
 */
namespace dalnetix
{
    public enum clientType
    {
        ctUnknown = 0,
        ctQuadClient = 1,
        Pro = ctQuadClient,         // the native desktop client (prileto_net)
        NATIVE_TYPE = ctQuadClient,
        _SYSTEM = ctQuadClient,
        ctPluginClient = 2
    };
}
