// Compile-only stand-in for MahApps.Metro.IconPacks' FontAwesome icon control, with only the kinds
// the add-in names. It carries no glyph data, so it draws nothing.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        BalanceScaleLeftSolid,
        BarcodeSolid,
        CircleInfoSolid,
        CogSolid,
        CogsSolid,
        CrownSolid,
        DrawPolygonSolid,
        HomeSolid,
        IdCardSolid,
        MapPinSolid,
        RobotSolid,
        RulerHorizontalSolid,
    }

    public class PackIconFontAwesome : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconFontAwesomeKind), typeof(PackIconFontAwesome));

        public PackIconFontAwesomeKind Kind
        {
            get => (PackIconFontAwesomeKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
