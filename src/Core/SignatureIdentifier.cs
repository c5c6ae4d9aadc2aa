using System;
using System.Collections.Generic;
using System.Linq;

namespace OreScout.Core
{
    /// <summary>Ergebnisstatus einer Deutung.</summary>
    public enum DeutungsStatus { Gefunden, KeinGueltigerWert, KeineDaten }

    /// <summary>
    /// Liest aus einer Fels-Signatur das Erz, das zu ihr passen kann.
    ///
    /// Die Klasse bekommt den Katalog als Parameter statt ihn selbst zu besitzen — wer Zugriff
    /// sucht, muss den Katalog ausdruecklich herumreichen.
    /// </summary>
    public static class SignatureIdentifier
    {
        // ─────────────────────────────────────────────────────────────────
        // Die eine Deutung
        // ─────────────────────────────────────────────────────────────────

        /// <summary>Liefert das <paramref name="kontext"/>-passende Ergebnis zu einer Signatur.
        /// Der <see cref="DeutungsStatus"/> unterscheidet Fund, ungueltigen Wert und fehlende Daten;
        /// ohne Fund werden die naechstgelegenen lesbaren Werte mitgeliefert.</summary>
        public static DeutungsErgebnis Deute(MiningKatalog katalog, int wert, string kontext = "asteroid",
                                             Ort? ort = null, int toleranz = 0)
        {
            if (katalog == null) throw new ArgumentNullException(nameof(katalog));
            // A negative tolerance would reject every value, so it is clamped to 0.
            toleranz = Math.Max(0, toleranz);

            Treffer[] leereListe = Array.Empty<Treffer>();
            int[] nachbarnLeer = Array.Empty<int>();
            // An empty context cannot match any signal, so it counts as missing data rather than
            // an invalid value.
            if (string.IsNullOrEmpty(kontext))
                return new DeutungsErgebnis(wert, ort, kontext ?? "", DeutungsStatus.KeineDaten, leereListe, nachbarnLeer);

            var passend = katalog.Daten.Signale
                .Where(s => string.Equals(s.Kontext, kontext, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (passend.Count == 0)
                return new DeutungsErgebnis(wert, ort, kontext, DeutungsStatus.KeineDaten, leereListe, nachbarnLeer);

            // Catalogue signatures below 1 are skipped, so a value below 1 can never match.
            if (wert <= 0)
                return new DeutungsErgebnis(wert, ort, kontext, DeutungsStatus.KeinGueltigerWert,
                    leereListe, NaechsteWerte(katalog, passend, wert, 4));

            // am Ort vorkommende Erze mit ihrer groessten Chance
            Dictionary<string, double>? amOrt = null;
            if (ort is not null)
            {
                amOrt = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                // An ore can be listed several times at one location, so only its largest chance
                // is kept. Only the entries of the context's mining method count.
                foreach (var v in katalog.VorkommenAn(ort, MiningKatalog.Abbaumethode(kontext)))
                    amOrt[v.Erz.Schluessel] = Math.Max(
                        amOrt.TryGetValue(v.Erz.Schluessel, out var c) ? c : 0, v.Chance);
            }

            var roh = new List<Treffer>();
            foreach (var s in passend)
            {
                Erz? erz = katalog.FindeErz(s.Erz);
                // Signals whose ore is missing from the catalogue, or whose signature is below 1,
                // are ignored rather than reported.
                if (erz is null || s.Signatur <= 0) continue;

                int knoten = Seltenheit.MaxBrocken(s.Tier);
                for (int f = 1; f <= knoten; f++)
                {
                    // Each node multiplies the base signature, e.g. a signal of 1700 with three
                    // nodes reads 5100.
                    int soll = s.Signatur * f;
                    // With toleranz 0 only exact multiples match; toleranz 50 also accepts 5050 to
                    // 5150.
                    if (Math.Abs(soll - wert) > toleranz) continue;

                    // Null means no location was given, which is distinct from false, meaning not
                    // found at the given location.
                    bool? amOrtHier = null;
                    double? chance = null;
                    if (amOrt is not null)
                    {
                        bool hier = amOrt.TryGetValue(s.Erz, out var c);
                        amOrtHier = hier;
                        if (hier) chance = c;
                    }
                    roh.Add(new Treffer(erz, s.Signatur, f, soll, s.Tier, amOrtHier, chance));
                }
            }

            // Without a hit the value is treated as unreadable, and the nearest readable values
            // are suggested instead.
            if (roh.Count == 0)
                return new DeutungsErgebnis(wert, ort, kontext, DeutungsStatus.KeinGueltigerWert,
                    leereListe, NaechsteWerte(katalog, passend, wert, 4));

            // am Ort vorkommende zuerst und innerhalb von denen die wahrscheinlichsten
            var treffer = roh
                .OrderByDescending(t => t.AmOrt ?? false)
                .ThenByDescending(t => t.Chance ?? -1)
                .ThenBy(t => t.Knoten)
                .ThenBy(t => t.Erz.Anzeige, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            return new DeutungsErgebnis(wert, ort, kontext, DeutungsStatus.Gefunden, treffer, nachbarnLeer);
        }

        /// <summary>Die Signaturen, die der Scanner fuer diesen Kontext <b>lesen kann</b> — damit
        /// man gar nicht erst irgendeine Zahl erfindet.</summary>
        public static IReadOnlyList<int> MoeglicheWerte(MiningKatalog katalog, string kontext)
        {
            return AlleWerte(katalog.Daten.Signale
                .Where(s => string.Equals(s.Kontext, kontext, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(v => v).ToList();
        }

        /// <summary>
        /// A set, because several ores or node counts can produce the same reading.
        /// </summary>
        private static HashSet<int> AlleWerte(IEnumerable<Signal> signale)
        {
            var alle = new HashSet<int>();
            foreach (var s in signale)
            {
                if (s.Signatur <= 0) continue;
                int knoten = Seltenheit.MaxBrocken(s.Tier);
                for (int f = 1; f <= knoten; f++) alle.Add(s.Signatur * f);
            }
            return alle;
        }

        private static IReadOnlyList<int> NaechsteWerte(MiningKatalog katalog, IEnumerable<Signal> signale, int ziel, int wieviele)
        {
            // Values are chosen by distance with ties going to the smaller value, then re-sorted
            // ascending for display. For a target of 100 with values 90 and 110, 90 is taken
            // first.
            return AlleWerte(signale)
                   .OrderBy(v => Math.Abs(v - ziel))
                   .ThenBy(v => v)
                   .Take(wieviele)
                   .OrderBy(v => v)
                   .ToList();
        }
    }
}
