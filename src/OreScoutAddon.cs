using System.Drawing;
using System.IO;
using OreScout.Core;
using OreScout.Services;
using OreScout.UI;
using SCOverlay.API;

namespace OreScout;

/// <summary>
/// Der Einstieg fuer den Host: laedt Einstellungen und Katalog, oeffnet das Fenster und zeichnet
/// die Merkliste ins Overlay.
/// </summary>
public sealed class OreScoutAddon : IAddon
{
    private IAddonHost _host;
    private OreScoutSettings _einst;
    private MiningDataService _daten;
    private OreScoutWindow? _fenster;

    public void Initialize(IAddonHost host)
    {
        _host = host;
        // Einstellungen und Zwischenspeicher liegen neben der Addon-DLL.
        string ordner = Path.GetDirectoryName(typeof(OreScoutAddon).Assembly.Location) ?? "";
        _einst = OreScoutSettings.Laden(Path.Combine(ordner, "orescout.json"));
        _daten = new MiningDataService(_einst.DatenUrl, Path.Combine(ordner, "miningdaten.json"));
        _daten.KatalogGeaendert += (_, _) => HudGeaendert();
        _daten.Laden();
        _ = _daten.AktualisierenAsync();
    }

    /// <summary>Ein Fenster zur Zeit; ein zweites Oeffnen holt es nach vorn.</summary>
    public void Open()
    {
        if (_fenster != null)
        {
            _fenster.Activate();
            return;
        }
        _fenster = new OreScoutWindow(_host, _daten, _einst, HudGeaendert);
        _fenster.Closed += (_, _) => _fenster = null;
        _fenster.Show();
    }

    /// <summary>Je gemerktem Erz eine Zeile: Name und Basissignatur, vorrangig die des Asteroiden.</summary>
    public void Draw(Graphics g, Rectangle bounds)
    {
        MiningKatalog? k = _daten.Katalog;
        if (!_einst.HudAn || k == null)
            return;
        using var schrift = new Font("Segoe UI", 10f);
        float y = bounds.Top;
        foreach (string schluessel in _einst.Merkliste)
        {
            int? signatur = (k.FindeSignal(schluessel, "asteroid") ?? k.FindeSignal(schluessel, "surface"))?.Signatur;
            g.DrawString(k.Anzeige(schluessel) + (signatur != null ? "  " + signatur : ""), schrift, Brushes.White, bounds.Left, y);
            y += schrift.GetHeight(g);
        }
    }

    public void Shutdown() => _fenster?.Close();

    private void HudGeaendert() => _host.InvalidateOverlay();
}
