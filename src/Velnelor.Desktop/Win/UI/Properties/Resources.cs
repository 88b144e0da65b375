using System.Drawing;

namespace Velnelor.Desktop.Win.UI.Properties;

/// <summary>
/// The tray icons, embedded from Properties/Icons (see the project file). The .ico files there are
/// blank placeholders until the real artwork is added. Each read makes a new Icon.
/// </summary>
internal static class Resources
{
    internal static Icon standard_ico => Load("standard");
    internal static Icon disconnected_ico => Load("disconnected");
    internal static Icon uploading_1_ico => Load("uploading_1");
    internal static Icon uploading_2_ico => Load("uploading_2");
    internal static Icon uploading_3_ico => Load("uploading_3");
    internal static Icon uploading_4_ico => Load("uploading_4");
    internal static Icon uploading_5_ico => Load("uploading_5");
    internal static Icon uploading_6_ico => Load("uploading_6");
    internal static Icon uploading_7_ico => Load("uploading_7");
    internal static Icon uploading_8_ico => Load("uploading_8");

    private static Icon Load(string name)
    {
        using var stream = typeof(Resources).Assembly.GetManifestResourceStream($"Velnelor.Desktop.Win.UI.Properties.Icons.{name}.ico");
        return new Icon(stream);
    }
}
