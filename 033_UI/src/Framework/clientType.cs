namespace dalnetix
{
    public enum clientType
    {
        ctUnknown = 0,
        ctQuadClient = 1,
        ctPluginClient = 2
    };
}
