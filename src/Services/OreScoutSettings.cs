using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OreScout.Services;

/// <summary>
/// Die Einstellungen des Addons in einer JSON-Datei. Jede Aenderung wird sofort geschrieben,
/// das Laden schreibt nichts.
/// </summary>
public sealed class OreScoutSettings
{
    private static readonly JsonSerializerOptions Format = new() { WriteIndented = true };

    /// <summary>Erst nach dem Laden gesetzt, damit die Setter beim Einlesen nicht schreiben.</summary>
    private string? _pfad;
    private string _datenUrl = "";
    private int _toleranz;
    private bool _hudAn;
    private string? _letzterOrt;

    /// <summary>Adresse des Katalogs; leer, solange keine eingetragen ist.</summary>
    public string DatenUrl { get => _datenUrl; set { _datenUrl = value; Speichern(); } }
    public int Toleranz { get => _toleranz; set { _toleranz = value; Speichern(); } }
    public bool HudAn { get => _hudAn; set { _hudAn = value; Speichern(); } }
    public string? LetzterOrt { get => _letzterOrt; set { _letzterOrt = value; Speichern(); } }

    /// <summary>Die Schluessel der gemerkten Erze.</summary>
    [JsonInclude]
    public List<string> Merkliste { get; private set; } = new();

    /// <summary>Liest die Datei; fehlt sie, gelten die Vorgaben.</summary>
    public static OreScoutSettings Laden(string pfad)
    {
        OreScoutSettings einst = File.Exists(pfad)
            ? JsonSerializer.Deserialize<OreScoutSettings>(File.ReadAllText(pfad)) ?? new OreScoutSettings()
            : new OreScoutSettings();
        einst._pfad = pfad;
        return einst;
    }

    public bool IstGemerkt(string schluessel)
        => Merkliste.Contains(schluessel, StringComparer.OrdinalIgnoreCase);

    /// <summary>Merkt das Erz oder nimmt es zurueck; true, wenn es nun gemerkt ist.</summary>
    public bool Umschalten(string schluessel)
    {
        bool gemerkt = Merkliste.RemoveAll(m => string.Equals(m, schluessel, StringComparison.OrdinalIgnoreCase)) == 0;
        if (gemerkt)
            Merkliste.Add(schluessel);
        Speichern();
        return gemerkt;
    }

    private void Speichern()
    {
        if (_pfad != null)
            File.WriteAllText(_pfad, JsonSerializer.Serialize(this, Format));
    }
}
