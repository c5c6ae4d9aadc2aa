// Stand-in for the overlay host's API: the host program that brings it is not rebuilt here.
using System.Windows;
using System.Windows.Media;
using SCOverlay.API;

namespace SCOverlayNyx;

/// <summary>Gibt einem Fenster die Pinsel des Host-Themas.</summary>
public static class NyxBridge
{
    public static void Apply(Window window, IAddonHost host)
    {
        window.Resources["Accent"] = new SolidColorBrush(Color.FromRgb(0x3A, 0xB4, 0xE0));
        window.Resources["TextDim"] = new SolidColorBrush(Color.FromRgb(0x80, 0x88, 0x90));
    }
}
