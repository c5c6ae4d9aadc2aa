/*
 * Help window: loads its XAML layout, then adds the host theme's Accent and TextDim brushes.
 */
using System.Windows;
using SCOverlay.API;

namespace OreScout.UI;

/// <summary>Kurze Anleitung zum Hauptfenster.</summary>
public partial class HilfeWindow : Window
{
    public HilfeWindow(IAddonHost host)
    {
        InitializeComponent();
        SCOverlayNyx.NyxBridge.Apply(this, host);
    }
}
