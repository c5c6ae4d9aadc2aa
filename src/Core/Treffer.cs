namespace OreScout.Core;

/// <summary>Ein Erz, das in Frage kommt: Brockenzahl, Signatur und Chance am Ort.</summary>
public sealed record Treffer(Erz Erz, int Basis, int Knoten, int Signatur, string? Tier, bool? AmOrt, double? Chance)
{
    /// <summary>
    /// A single rock shows just the name; three rocks show "3x" before the name.
    /// </summary>
    public string Beschreibung => Knoten != 1 ? $"{Knoten}x {Erz.Anzeige}" : Erz.Anzeige;
}
