using System.Collections.Generic;

namespace OreScout.Core;

/// <summary>Ein Abbauort mit System, Typ, Signal-Kontext und seinen Erzen.</summary>
public sealed record Ort(string Id, string Name, string System, string Typ, string? SignalKontext,
    IReadOnlyList<OrtErz> Erze);
