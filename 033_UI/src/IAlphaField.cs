namespace dalnetix
{
    public interface IAlphaField
    {
        bool _focus { get; set; }

        // forward keyboard events from the alphanumeric keyboard
        void onKeyboardCmd(int _cmd);
        /// <summary>
        /// Input arrives as a string, so it is not limited to one character.
        /// </summary>
        void onKeyboardChar(string _char);
    }
}
