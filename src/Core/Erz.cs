namespace OreScout.Core;

/// <summary>Ein Erz: Schluessel, deutscher Anzeigename, Abbauart und Kennwerte.</summary>
public sealed record Erz(string Schluessel, string Anzeige, bool IstFps, bool IstFahrzeug,
    double Widerstand, double Instabilitaet, double ClusterFaktor);
