using System.Collections.Generic;

namespace OreScout.Core;

/// <summary>Der ganze Katalog, wie er als JSON geliefert wird: Stand, Erze, Signale und Orte.</summary>
public sealed record MiningDaten(string Patch, string Stand, int Datensatz, IReadOnlyList<Erz> Erze,
    IReadOnlyList<Signal> Signale, IReadOnlyList<Ort> Orte);
