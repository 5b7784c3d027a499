/*
 * Declares switching the app theme by a theme name string.
 */
namespace JalvaTro.Core.Utils
{
    public interface IThemeChanger
    {
        void ChangeTheme(string newTheme);
    }
}
