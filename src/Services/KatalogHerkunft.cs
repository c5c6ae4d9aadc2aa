namespace OreScout.Services
{
    /// <summary>
    /// Woher der jetzt verwendete Katalog kam.
    /// </summary>
    public enum KatalogHerkunft
    {
        /// <summary>
        /// The catalogue was loaded from the local cache.
        /// </summary>
        Zwischenspeicher,
        Netz,
        Bestaetigt,
    }
}
