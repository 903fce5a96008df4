using System;
using System.Globalization;

// Culture and theme notifications the client hands to the quads (022, 006, 026 implement them).
namespace Selsatia.Common.L10N
{
    /// <summary>
    /// Carries the culture the client switched to. Only the constructor sets it.
    /// </summary>
    public class CultureEventArgs : EventArgs
    {
        public CultureEventArgs(CultureInfo culture) { Culture = culture; }

        public CultureInfo Culture { get; private set; }
    }

    // A quad that follows a change of the client's language.
    public interface ILocalizableQuadContent : dalnetix.IQuadContent
    {
        void OnCultureChanged(CultureEventArgs args);
    }

    public interface ILocalizable
    {
        void Localize();
    }

    /// <summary>
    /// There are only two theme modes, and OnThemeChanged always receives one of them.
    /// </summary>
    public enum ThemeMode
    {
        Light,
        Dark
    }

    public interface IThemeable
    {
        void OnThemeChanged(ThemeMode mode);
    }
}
