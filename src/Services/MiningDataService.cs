using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using OreScout.Core;

namespace OreScout.Services;

/// <summary>Woher der Katalog kam und, falls der letzte Abgleich scheiterte, warum.</summary>
public sealed record KatalogZustand(KatalogHerkunft Herkunft, string? LetzterFehler);

/// <summary>
/// Haelt den Katalog: liest ihn aus dem Zwischenspeicher und gleicht ihn mit der Quelle ab.
/// Ein Fehler beim Abgleich steht in <see cref="KatalogZustand.LetzterFehler"/>; der Katalog bleibt.
/// </summary>
public sealed class MiningDataService
{
    private static readonly HttpClient Http = new();

    private readonly string _quelle;
    private readonly string _zwischenspeicher;
    /// <summary>SHA-256 der Bytes, aus denen der jetzige Katalog gelesen wurde.</summary>
    private byte[]? _pruefsumme;

    public MiningKatalog? Katalog { get; private set; }
    public KatalogZustand Zustand { get; private set; } = new(KatalogHerkunft.Zwischenspeicher, null);
    public event Action<MiningKatalog, KatalogHerkunft>? KatalogGeaendert;

    public MiningDataService(string quelle, string zwischenspeicher)
    {
        _quelle = quelle;
        _zwischenspeicher = zwischenspeicher;
    }

    /// <summary>Liest den Zwischenspeicher, wenn es ihn gibt.</summary>
    public void Laden()
    {
        if (!File.Exists(_zwischenspeicher))
            return;
        try
        {
            byte[] bytes = File.ReadAllBytes(_zwischenspeicher);
            Setzen(Lesen(bytes), SHA256.HashData(bytes), KatalogHerkunft.Zwischenspeicher);
        }
        catch (Exception ex) { Zustand = Zustand with { LetzterFehler = ex.Message }; }
    }

    /// <summary>Laedt den Katalog von der Quelle: gleiche Bytes bestaetigen ihn, andere ersetzen ihn.</summary>
    public async Task AktualisierenAsync()
    {
        try
        {
            byte[] bytes = await Http.GetByteArrayAsync(_quelle);
            byte[] pruefsumme = SHA256.HashData(bytes);
            if (Katalog != null && _pruefsumme != null && pruefsumme.AsSpan().SequenceEqual(_pruefsumme))
            {
                Setzen(Katalog, pruefsumme, KatalogHerkunft.Bestaetigt);
                return;
            }
            MiningKatalog katalog = Lesen(bytes);
            File.WriteAllBytes(_zwischenspeicher, bytes);
            Setzen(katalog, pruefsumme, KatalogHerkunft.Netz);
        }
        catch (Exception ex) { Zustand = Zustand with { LetzterFehler = ex.Message }; }
    }

    private static MiningKatalog Lesen(byte[] bytes)
        => new(JsonSerializer.Deserialize<MiningDaten>(bytes) ?? throw new JsonException("Der Katalog ist leer."));

    private void Setzen(MiningKatalog katalog, byte[] pruefsumme, KatalogHerkunft herkunft)
    {
        Katalog = katalog;
        _pruefsumme = pruefsumme;
        Zustand = new KatalogZustand(herkunft, null);
        KatalogGeaendert?.Invoke(katalog, herkunft);
    }
}
