namespace OreScout.Core;

/// <summary>
/// Ein Erz am Ort – mit Chance und, wo vermessen, Signatur. Signaturen sind je
/// nach Abbaumethode verschieden und stehen daher nicht beim Erz, sondern hier.
/// </summary>
public sealed record OrtsVorkommen(Erz Erz, double Chance, bool Bestaetigt, int? Signatur, string? Tier);
