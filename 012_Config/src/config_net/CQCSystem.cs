namespace de.welvavia.config_net
{
    /// <summary> The brands (portals) the configuration program is built for. </summary>
    public enum FlexPortalId
    {
        Dratalix
    }

    /// <summary> The running configuration program: its brand, set by the program. </summary>
    public static class CQCSystem
    {
        public static FlexPortalId BrandID { get; set; }
    }
}
