using System.Collections.Generic;
using System.Linq;

namespace OreScout.Core;

/// <summary>Das Ergebnis einer Deutung: Eingabe, Ort, Kontext, Status, die Treffer und die naechsten Werte.</summary>
public sealed record DeutungsErgebnis(int Eingabe, Ort? Ort, string Kontext, DeutungsStatus Status,
    IReadOnlyList<Treffer> Treffer, IReadOnlyList<int> NaechsteWerte)
{
    public bool HatTreffer => Treffer.Count > 0;
    /// <summary>
    /// A null AmOrt counts as not at the location. The list is rebuilt on every access.
    /// </summary>
    public IReadOnlyList<Treffer> AmOrt => Treffer.Where(t => t.AmOrt == true).ToList();
}
