// Stand-in for the overlay host program: a short example that loads the addon, opens it and paints its overlay.
using System;
using System.Drawing;
using System.Windows.Forms;
using OreScout;
using SCOverlay.API;

namespace SCOverlay.Host;

/// <summary>Beispiel-Host: ein Formular als <see cref="IAddonHost"/>.</summary>
public sealed class HostForm : Form, IAddonHost
{
    private readonly OreScoutAddon _addon = new();

    public HostForm()
    {
        Text = "Overlay-Host (Beispiel)";
        BackColor = Color.Black;
        var oeffnen = new Button { Text = "OreScout oeffnen", Dock = DockStyle.Bottom, BackColor = SystemColors.Control };
        oeffnen.Click += (_, _) => _addon.Open();
        Controls.Add(oeffnen);
        _addon.Initialize(this);
    }

    public void LogError(string message, Exception ex) => Console.Error.WriteLine(message + Environment.NewLine + ex);

    public void InvalidateOverlay() => Invalidate();

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        _addon.Draw(e.Graphics, ClientRectangle);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _addon.Shutdown();
        base.OnFormClosed(e);
    }

    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new HostForm());
    }
}
