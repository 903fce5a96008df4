namespace dalnetix
{
    // Skin numbers of the client's menu, room and device views (<skin menu rooms devices> of the client config).
    public static class CSkins
    {
        /// <summary>
        /// Each field stays 0 until the client config's &lt;skin&gt; element assigns it.
        /// </summary>
        public static int _layoutMenu;
        public static int _layoutRooms;
        public static int _layoutDevices;
    }
}
