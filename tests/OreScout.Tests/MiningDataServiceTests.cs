/*
 * Runs the data service against a local HTTP server that the test starts itself, so real requests,
 * the checksum comparison and the cache writes are all exercised. The server sends whatever
 * _antwort holds when a request arrives, which lets a test switch between the sample, changed
 * bytes, broken JSON and a 404 between calls. Each test instance gets its own cache file in a new
 * temp folder.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using OreScout.Services;
using Xunit;

namespace OreScout.Tests;

/// <summary>Der Dienst gegen einen HTTP-Server auf 127.0.0.1, den der Test selbst startet.</summary>
public sealed class MiningDataServiceTests : IDisposable
{
    /// <summary>
    /// The sample file must contain seven ores and the exact text "Patch": "1.0", or the
    /// replacement in the first test changes nothing.
    /// </summary>
    private static readonly byte[] Beispiel = File.ReadAllBytes("miningdaten.json");
    private readonly string _zwischenspeicher = Path.Combine(Directory.CreateTempSubdirectory().FullName, "miningdaten.json");
    private readonly HttpListener _server = new();
    private readonly string _url;
    /// <summary>Was der Server ausliefert; null gibt 404.</summary>
    private byte[]? _antwort = Beispiel;

    public MiningDataServiceTests()
    {
        // Binding to port 0 lets the system pick a free port, which is then released so the
        // listener can take it.
        var frei = new TcpListener(IPAddress.Loopback, 0);
        frei.Start();
        int port = ((IPEndPoint)frei.LocalEndpoint).Port;
        frei.Stop();
        _url = $"http://127.0.0.1:{port}/miningdaten.json";
        _server.Prefixes.Add($"http://127.0.0.1:{port}/");
        _server.Start();
        // Serves requests one at a time until the listener is closed.
        _ = Task.Run(async () =>
        {
            while (_server.IsListening)
            {
                var kontext = await _server.GetContextAsync();
                kontext.Response.StatusCode = _antwort == null ? 404 : 200;
                if (_antwort != null)
                    await kontext.Response.OutputStream.WriteAsync(_antwort);
                kontext.Response.Close();
            }
        });
    }

    public void Dispose() => _server.Close();

    [Fact]
    public async Task Abgleich_NetzBestaetigtUndZwischenspeicher()
    {
        var dienst = new MiningDataService(_url, _zwischenspeicher);
        var ereignisse = new List<KatalogHerkunft>();
        dienst.KatalogGeaendert += (_, h) => ereignisse.Add(h);

        // The first fetch finds no catalog, so it parses the bytes, writes them to the cache and
        // reports Netz.
        await dienst.AktualisierenAsync();
        Assert.Equal(KatalogHerkunft.Netz, dienst.Zustand.Herkunft);
        Assert.Equal(Beispiel, File.ReadAllBytes(_zwischenspeicher));
        var katalog = dienst.Katalog!;
        Assert.Equal(7, katalog.Erze.Count);

        // Identical bytes only confirm the catalog: the same catalog object stays and a second
        // event reports Bestaetigt.
        await dienst.AktualisierenAsync();
        Assert.Equal(KatalogHerkunft.Bestaetigt, dienst.Zustand.Herkunft);
        Assert.Same(katalog, dienst.Katalog);
        Assert.Equal(new[] { KatalogHerkunft.Netz, KatalogHerkunft.Bestaetigt }, ereignisse);

        // A new service reads the cache and keeps its checksum, so the next fetch of the same
        // bytes confirms it.
        var neuerStart = new MiningDataService(_url, _zwischenspeicher);
        neuerStart.Laden();
        Assert.Equal(KatalogHerkunft.Zwischenspeicher, neuerStart.Zustand.Herkunft);
        Assert.Equal(katalog.Orte.Select(o => o.Id), neuerStart.Katalog!.Orte.Select(o => o.Id));
        await neuerStart.AktualisierenAsync();
        Assert.Equal(KatalogHerkunft.Bestaetigt, neuerStart.Zustand.Herkunft);

        _antwort = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Beispiel).Replace("\"Patch\": \"1.0\"", "\"Patch\": \"1.1\""));
        await neuerStart.AktualisierenAsync();
        Assert.Equal((KatalogHerkunft.Netz, "1.1"), (neuerStart.Zustand.Herkunft, neuerStart.Katalog!.Patch));
        Assert.Equal(_antwort, File.ReadAllBytes(_zwischenspeicher));
    }

    [Fact]
    public async Task Abgleich_FehlerLassenDenKatalogStehen()
    {
        var dienst = new MiningDataService(_url, _zwischenspeicher);
        await dienst.AktualisierenAsync();
        var katalog = dienst.Katalog;

        _antwort = null;
        await dienst.AktualisierenAsync();
        Assert.NotNull(dienst.Zustand.LetzterFehler);

        // Broken JSON fails during parsing, before the cache is written, so the cache still holds
        // the sample.
        _antwort = Encoding.UTF8.GetBytes("{ kaputt");
        await dienst.AktualisierenAsync();
        Assert.NotNull(dienst.Zustand.LetzterFehler);
        Assert.Equal(Beispiel, File.ReadAllBytes(_zwischenspeicher));

        _antwort = Beispiel;
        await dienst.AktualisierenAsync();
        Assert.Null(dienst.Zustand.LetzterFehler);

        // With the server gone the request fails, and the catch only sets the error, so the origin
        // stays Bestaetigt from the fetch before.
        _server.Close();
        await dienst.AktualisierenAsync();
        Assert.NotNull(dienst.Zustand.LetzterFehler);
        Assert.Same(katalog, dienst.Katalog);
        Assert.Equal(KatalogHerkunft.Bestaetigt, dienst.Zustand.Herkunft);

        // An empty source makes the request fail, leaving no catalog at all.
        var ohneQuelle = new MiningDataService("", _zwischenspeicher);
        await ohneQuelle.AktualisierenAsync();
        Assert.Null(ohneQuelle.Katalog);
        Assert.NotNull(ohneQuelle.Zustand.LetzterFehler);
    }
}
