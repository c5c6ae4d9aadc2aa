namespace OreScout.Core;

/// <summary>Ein Erz an einem Ort: Abbaumethode ("ship", "vehicle", "fps"), Chance in Prozent, ob nachgemessen.</summary>
public sealed record OrtErz(string Erz, string Kontext, double Chance, bool Bestaetigt);
