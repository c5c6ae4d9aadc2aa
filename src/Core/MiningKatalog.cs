using System.Collections.Generic;
using System.Linq;

namespace OreScout.Core;

/// <summary>
/// Nachschlagewerk ueber den Miningdaten: Erze und Orte nach Schluessel,
/// Signaturen je Erz und Kontext.
/// </summary>
public sealed class MiningKatalog
{
    private readonly Dictionary<string, Erz> _erzeNachSchluessel;
    private readonly Dictionary<string, Signal> _signale;
    private readonly Dictionary<string, Ort> _orteNachId;

    public MiningDaten Daten { get; }

    public string Patch => Daten.Patch;
    public string Stand => Daten.Stand;
    public int Datensatz => Daten.Datensatz;

    public IReadOnlyList<Erz> Erze { get; }
    public IReadOnlyList<Ort> Orte { get; }

    public MiningKatalog(MiningDaten daten)
    {
        Daten = daten ?? throw new System.ArgumentNullException(nameof(daten));

        // Keys match case-insensitively. Entries with a null or empty key are skipped, and if a
        // key repeats, the last entry wins.
        _erzeNachSchluessel = new Dictionary<string, Erz>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var erz in daten.Erze)
        {
            if (!string.IsNullOrEmpty(erz.Schluessel))
                _erzeNachSchluessel[erz.Schluessel] = erz;
        }

        _signale = new Dictionary<string, Signal>(System.StringComparer.OrdinalIgnoreCase);
        // Signals are keyed by ore and context joined with "|". There is no empty check here, and
        // a repeated ore/context pair keeps the last signal.
        foreach (var signal in daten.Signale)
            _signale[SignalSchluessel(signal.Erz, signal.Kontext)] = signal;

        // Same rules as for ores: case-insensitive, empty ids skipped, last duplicate wins.
        _orteNachId = new Dictionary<string, Ort>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var ort in daten.Orte)
        {
            if (!string.IsNullOrEmpty(ort.Id))
                _orteNachId[ort.Id] = ort;
        }

        // The display order follows the current culture, so it can differ between machines.
        // Lookups do not depend on it.
        Erze = daten.Erze.OrderBy(e => e.Anzeige, System.StringComparer.CurrentCultureIgnoreCase).ToList();
        Orte = daten.Orte
            .OrderBy(o => o.System, System.StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(o => o.Name, System.StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private static string SignalSchluessel(string erz, string kontext) => erz + "|" + kontext;

    public Erz? FindeErz(string? schluessel)
        => schluessel != null && _erzeNachSchluessel.TryGetValue(schluessel, out var erz) ? erz : null;

    public Ort? FindeOrt(string? id)
        => id != null && _orteNachId.TryGetValue(id, out var ort) ? ort : null;

    /// <summary>Deutscher Anzeigename eines Schluessels; unbekannte Schluessel bleiben erhalten.</summary>
    public string? Anzeige(string? schluessel) => FindeErz(schluessel)?.Anzeige ?? schluessel;

    /// <summary>Signal eines Erzes je Kontext; <c>null</c> wenn nicht vermessen.</summary>
    public Signal? FindeSignal(string? erz, string? kontext)
    {
        // A missing ore or context never reaches the dictionary, so a null key cannot throw there.
        if (string.IsNullOrEmpty(erz) || string.IsNullOrEmpty(kontext))
            return null;
        return _signale.TryGetValue(SignalSchluessel(erz, kontext), out var signal) ? signal : null;
    }

    /// <summary>Alle Vermessungen eines Erzes, nach Kontext sortiert.</summary>
    public IReadOnlyList<Signal> SignaleVonErz(string erz)
        => Daten.Signale
            .Where(s => string.Equals(s.Erz, erz, System.StringComparison.OrdinalIgnoreCase))
            .OrderBy(s => s.Kontext, System.StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Die Signaturen eines Erzes je Brockenzahl: von einem Brocken bis zur
    /// Hoechstzahl seiner Seltenheit das Vielfache seiner Signatur.
    /// </summary>
    public IReadOnlyList<(int Brocken, int Signatur)> Staffel(string? erz, string kontext)
    {
        var signal = FindeSignal(erz, kontext);
        if (signal == null)
            return System.Array.Empty<(int, int)>();

        // An unknown or missing tier allows one rock. Example: a rare ore with signature 2000
        // gives 1→2000, 2→4000, 3→6000, 4→8000.
        var hoechster = Seltenheit.MaxBrocken(signal.Tier);
        var staffel = new List<(int, int)>(hoechster);
        for (var brocken = 1; brocken <= hoechster; brocken++)
            staffel.Add((brocken, signal.Signatur * brocken));
        return staffel;
    }

    /// <summary>
    /// Die Vermessungen eines Erzes gruppiert nach Signatur: alle Kontexte, in
    /// denen das Erz dieselbe Signatur hat, unter einer Zeile. Nach der Signatur
    /// aufsteigend, also das kleinste Signal zuerst.
    /// </summary>
    public IReadOnlyList<(string Kontexte, Signal Signal)> SignalGruppen(string? erz)
    {
        var gruppen = new List<(string Kontexte, Signal Signal)>();
        // Groups come out by ascending signature. Within a group, contexts keep the ordinal order
        // set by SignaleVonErz.
        foreach (var gruppe in SignaleVonErz(erz!).GroupBy(s => s.Signatur).OrderBy(g => g.Key))
        {
            var kontexte = gruppe.Select(s => s.Kontext).ToList();
            // The first signal stands for the whole group, so its tier is the one shown for every
            // context in that line.
            gruppen.Add((string.Join(" / ", kontexte), gruppe.First()));
        }
        return gruppen;
    }

    /// <summary>
    /// Alle Vorkommen an einem Ort, beste Chance zuerst. <paramref name="abbaumethode"/>
    /// waehlt die Abbaumethode der Vorkommen; <c>null</c> zeigt alle Methoden.
    /// </summary>
    public IReadOnlyList<OrtsVorkommen> VorkommenAn(Ort? ort, string? abbaumethode = "ship")
    {
        if (ort == null)
            return System.Array.Empty<OrtsVorkommen>();

        var vorkommen = new List<OrtsVorkommen>();
        foreach (var ortErz in ort.Erze)
        {
            // A null method keeps every entry. Otherwise only entries whose method matches,
            // ignoring case, are kept.
            if (abbaumethode != null
                && !string.Equals(ortErz.Kontext, abbaumethode, System.StringComparison.OrdinalIgnoreCase))
                continue;

            var erz = FindeErz(ortErz.Erz);
            // Ores the catalogue does not know are dropped rather than shown by their raw key.
            if (erz == null)
                continue;

            // The signature is looked up under the location's signal context, not the entry's
            // method, so it is null when that context has no measurement.
            var signal = FindeSignal(ortErz.Erz, ort.SignalKontext);
            vorkommen.Add(new OrtsVorkommen(erz, ortErz.Chance, ortErz.Bestaetigt, signal?.Signatur, signal?.Tier));
        }
        // Ties in chance are broken by display name so the order stays fixed.
        return vorkommen.OrderByDescending(v => v.Chance).ThenBy(v => v.Erz.Anzeige, System.StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// Alle Orte, an denen ein Erz vorkommt, haeufigste zuerst.
    /// </summary>
    public IReadOnlyList<(Ort Ort, OrtErz Vorkommen)> OrteMitErz(string? erz, string? abbaumethode = "ship")
    {
        var orte = new List<(Ort, OrtErz)>();
        foreach (var ort in Orte)
        {
            foreach (var ortErz in ort.Erze)
            {
                // Matching ignores case. A null ore only matches entries whose ore is null.
                if (!string.Equals(ortErz.Erz, erz, System.StringComparison.OrdinalIgnoreCase))
                    continue;
                if (abbaumethode != null && !string.Equals(ortErz.Kontext, abbaumethode, System.StringComparison.OrdinalIgnoreCase))
                    continue;
                orte.Add((ort, ortErz));
            }
        }
        // The sort is stable, so locations with equal chance keep their system-then-name order
        // from Orte.
        return orte.OrderByDescending(t => t.Item2.Chance).ToList();
    }

    /// <summary>Orte mit Signalkontext, an denen mindestens ein Vorkommen eine Signatur hat.</summary>
    public IReadOnlyList<Ort> ZerlegbareOrte()
        => Orte
            .Where(o => !string.IsNullOrEmpty(o.SignalKontext)
                        && VorkommenAn(o, Abbaumethode(o.SignalKontext)).Any(v => v.Signatur != null))
            .ToList();

    /// <summary>Die Abbaumethode, deren Vorkommen ein Signal-Kontext liest: Handabbau und Fahrzeug
    /// ihre eigene, alle anderen das Schiff.</summary>
    internal static string Abbaumethode(string kontext)
        => kontext.ToLowerInvariant() is "fps" or "vehicle" ? kontext : "ship";
}
