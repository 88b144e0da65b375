/*
 * Choices for button appearance and for which side an icon sits.
 */
namespace Velnelor.Desktop.Win.UI.Controls;
public enum ModernButtonStyle
{
    Filled,
    Outlined,
    Text,
    Flat
}
public enum IconPlacement
{
    Left,
    Right,
    Top,
    Bottom
}
