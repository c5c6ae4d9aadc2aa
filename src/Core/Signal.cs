namespace OreScout.Core;

/// <summary>Die Signatur eines Erzes in einem Kontext ("asteroid", "surface", ...) mit seiner Seltenheit.</summary>
public sealed record Signal(string Erz, string Kontext, int Signatur, string? Tier);
