/*
 * Maps a tier string, compared case-insensitively with null treated as empty, to its highest chunk
 * count and to a German display name.
 */
namespace OreScout.Core;

/// <summary>Seltenheitsstufen der Erze: Hoechstzahl der Brocken und deutscher Anzeigename.</summary>
public static class Seltenheit
{
    /// <summary>
    /// Unknown or null tiers give 1, so Staffel lists a single row; "Epic" gives 3.
    /// </summary>
    public static int MaxBrocken(string? tier)
        => (tier ?? "").ToLowerInvariant() switch
        {
            "legendary" => 2,
            "epic" => 3,
            "rare" => 4,
            "uncommon" => 5,
            "common" => 6,
            _ => 1
        };

    /// <summary>
    /// Also names the "fps" and "vehicle" contexts; null and empty give empty, and unknown values
    /// come back unchanged in their original case.
    /// </summary>
    public static string Anzeige(string? tier)
        => (tier ?? "").ToLowerInvariant() switch
        {
            "legendary" => "legendaer",
            "epic" => "episch",
            "rare" => "selten",
            "uncommon" => "ungewoehnlich",
            "common" => "haeufig",
            "fps" => "Handabbau",
            "vehicle" => "Fahrzeug",
            "" => "",
            _ => tier!
        };
}
