namespace dalnetix.UI.Popup
{
    // Key codes a popup receives in onKeyUp/onKeyDown from its click areas and buttons.
    public enum Key
    {
        OK = 0x01,
        EXIT = 0x02,
        NEXT = PopupButton.NEXT,
        PREVIOUS = PopupButton.PREVIOUS,
        ColorSlider = 0x64,
        ColorPadSave = 0x65,
        ColorPad = 0x66,
        RED = 0x67,
        GREEN = 0x68
    }

    public static class PopupButton
    {
        public const int OK = 0x01;
        public const int CANCEL = 0x02;
        public const int NEXT = 0x03;
        public const int PREVIOUS = 0x04;
    }
}
