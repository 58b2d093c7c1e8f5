// Compile-only stand-in for ControlzEx's theming (ThemeManager, Theme, ThemeSyncMode), holding only
// the members the add-in's App uses. WPF never runs here, so no theme resources are applied.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    public enum ThemeSyncMode
    {
        DoNotSync,
        SyncWithHighContrast,
    }

    public class Theme
    {
        public Theme(string name, string displayName, string baseColorScheme, string colorScheme,
            Color primaryAccentColor, Brush showcaseBrush, bool isRuntimeGenerated, bool isHighContrast)
        {
            Name = name;
            IsHighContrast = isHighContrast;
        }

        public string Name { get; }
        public bool IsHighContrast { get; }
    }

    public class ThemeManager
    {
        private readonly List<Theme> themes = new List<Theme>();

        public static ThemeManager Current { get; } = new ThemeManager();

        public ThemeSyncMode ThemeSyncMode { get; set; }

        /// <summary>The theme last chosen, by name or by the high-contrast sync.</summary>
        private Theme currentTheme;

        /// <summary>With SyncWithHighContrast, picks an added high-contrast theme while Windows is in high contrast.</summary>
        public void SyncTheme()
        {
            if (ThemeSyncMode == ThemeSyncMode.SyncWithHighContrast && SystemParameters.HighContrast)
                currentTheme = themes.FirstOrDefault(t => t.IsHighContrast) ?? currentTheme;
        }

        public Theme AddTheme(Theme theme)
        {
            themes.Add(theme);
            return theme;
        }

        /// <summary>Looks the theme up by name among the added ones; null when none has that name.</summary>
        public Theme ChangeTheme(Application app, string themeName)
        {
            var theme = themes.FirstOrDefault(t => t.Name == themeName);
            if (theme != null)
                currentTheme = theme;
            return theme;
        }
    }
}
