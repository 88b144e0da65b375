/*
 * Five visual style choices for modern controls, from default to flat.
 */
namespace Velnelor.Desktop.Win.UI.Controls;
public enum ModernStyle
{
    Default,
    Elevated,
    Outlined,
    Filled,
    Flat
}
