/*
 * Checks signature decoding and the catalog queries against one small fixed catalog of three ores,
 * their signals per context and five places. The expected values follow from those numbers, so
 * changing a signal or a chance there moves several assertions at once.
 */
using OreScout.Core;
using Xunit;

namespace OreScout.Tests;

public class CoreTests
{
    private static Erz E(string schluessel, string anzeige) => new(schluessel, anzeige, false, false, 0, 0, 1);

    /// <summary>Titan (selten) und Gold (legendaer) ergeben beide 4000; Kupfer gibt es nur am Asteroiden.</summary>
    internal static readonly MiningKatalog Katalog = new(new MiningDaten("4.0", "2026-12-01", 1,
        new[] { E("titan", "Titan"), E("gold", "Gold"), E("kupfer", "Kupfer") },
        new[]
        {
            new Signal("titan", "asteroid", 2000, "rare"), new Signal("titan", "surface", 2000, "Rare"),
            new Signal("gold", "asteroid", 4000, "legendary"), new Signal("gold", "surface", 3500, "legendary"),
            new Signal("gold", "vehicle", 4000, "legendary"),
            new Signal("kupfer", "asteroid", 1900, "common"),
        },
        new[]
        {
            new Ort("yela", "Yela", "Stanton", "asteroid_belt", "asteroid", new[]
                { new OrtErz("titan", "ship", 25, true), new OrtErz("titan", "ship", 10, false), new OrtErz("kupfer", "ship", 40, false), new OrtErz("gold", "vehicle", 5, false) }),
            new Ort("daymar", "Daymar", "Stanton", "moon", "surface", new[]
                { new OrtErz("titan", "ship", 35, true), new OrtErz("gold", "ship", 20, true),
                  new OrtErz("titan", "fps", 50, false), new OrtErz("unbekannt", "ship", 60, false) }),
            new Ort("aberdeen", "Aberdeen", "Stanton", "moon", "surface", new[] { new OrtErz("kupfer", "ship", 30, true) }),
            new Ort("station", "Station", "Pyro", "mission_location", null, new[] { new OrtErz("titan", "ship", 5, true) }),
            new Ort("grube", "Grube", "Stanton", "moon", "vehicle", new[] { new OrtErz("gold", "vehicle", 15, true) }),
        }));

    [Fact]
    public void Zerleger_OrdnetNachOrtUndChance()
    {
        // Without a place or a context, both readings of 4000 count: gold once at 4000 and titan
        // twice at 2000, neither tied to a place.
        var ohneOrt = SignatureIdentifier.Deute(Katalog, 4000);
        Assert.Equal(DeutungsStatus.Gefunden, ohneOrt.Status);
        Assert.Equal(new[] { "Gold", "2x Titan" }, ohneOrt.Treffer.Select(t => t.Beschreibung));
        Assert.All(ohneOrt.Treffer, t => Assert.Null(t.AmOrt));

        var yela = Katalog.FindeOrt("YELA")!;
        // At Yela, titan has ship entries of 25 and 10 percent, while gold appears only for
        // vehicles, so titan is expected first with 25 and as the only hit at the place.
        var amOrt = SignatureIdentifier.Deute(Katalog, 4000, yela.SignalKontext!, yela);
        Assert.Equal(new[] { "titan", "gold" }, amOrt.Treffer.Select(t => t.Erz.Schluessel));
        Assert.Equal(25, amOrt.Treffer[0].Chance);
        Assert.False(amOrt.Treffer[1].AmOrt);
        Assert.Single(amOrt.AmOrt);
        // Mit Fahrzeug-Kontext zaehlen die Fahrzeug-Vorkommen des Ortes.
        var grube = Katalog.FindeOrt("grube")!;
        // Grube's context is vehicle, where gold's signal is 4000, and its 15 percent gold entry
        // is the single hit at the place.
        Assert.Equal(15, Assert.Single(SignatureIdentifier.Deute(Katalog, 4000, grube.SignalKontext!, grube).AmOrt).Chance);
    }

    [Fact]
    public void Zerleger_UngueltigerWertKeineDatenUndToleranz()
    {
        // 4100 matches no reading; the expected neighbours include 3800 and 5700, which are two
        // and three times copper's 1900, and 6000, which is three times titan's 2000.
        var ungueltig = SignatureIdentifier.Deute(Katalog, 4100);
        Assert.Equal(DeutungsStatus.KeinGueltigerWert, ungueltig.Status);
        Assert.Equal(new[] { 3800, 4000, 5700, 6000 }, ungueltig.NaechsteWerte);

        // No ore has an fps signal, so that context has no data, and 0 is not accepted as a
        // reading.
        Assert.Equal(DeutungsStatus.KeineDaten, SignatureIdentifier.Deute(Katalog, 4000, "fps").Status);
        Assert.Equal(DeutungsStatus.KeinGueltigerWert, SignatureIdentifier.Deute(Katalog, 0).Status);

        // A tolerance of 50 lets 4050 match both asteroid readings of 4000, while 49 matches none.
        var nah = SignatureIdentifier.Deute(Katalog, 4050, "asteroid", null, 50);
        Assert.Equal(2, nah.Treffer.Count);
        Assert.All(nah.Treffer, t => Assert.Equal(4000, t.Signatur));
        Assert.False(SignatureIdentifier.Deute(Katalog, 4050, "asteroid", null, 49).HatTreffer);
    }

    [Fact]
    public void Erzdetails_SignalGruppenStaffelUndOrte()
    {
        // Titan's asteroid and surface signals are both 2000 and merge into one group, while
        // gold's 3500 and 4000 form two groups in ascending order.
        var titan = Katalog.SignalGruppen("titan");
        Assert.Equal("asteroid / surface", Assert.Single(titan).Kontexte);
        Assert.Equal(new[] { 3500, 4000 }, Katalog.SignalGruppen("gold").Select(g => g.Signal.Signatur));

        // Titan's 2000 gives four steps up to 8000, copper's 1900 gives six, and copper has no
        // surface signal.
        Assert.Equal(new[] { (1, 2000), (2, 4000), (3, 6000), (4, 8000) }, Katalog.Staffel("titan", "asteroid"));
        Assert.Equal(6, Katalog.Staffel("kupfer", "asteroid").Count);
        Assert.Empty(Katalog.Staffel("kupfer", "surface"));

        // The expected order follows the chances 35, 25, 10 and 5, with Yela listed twice for its
        // two titan entries.
        Assert.Equal(new[] { "daymar", "yela", "yela", "station" }, Katalog.OrteMitErz("titan", "ship").Select(t => t.Ort.Id));
        Assert.Equal(50, Assert.Single(Katalog.OrteMitErz("titan", "fps")).Vorkommen.Chance);
    }

    [Fact]
    public void Ortsdetails_VorkommenJeAbbaumethodeUndZerlegbareOrte()
    {
        var daymar = Katalog.FindeOrt("daymar");
        // Daymar's context is surface, so its ship entries carry surface signatures, and the entry
        // with the unknown ore key does not appear.
        var schiff = Katalog.VorkommenAn(daymar, "ship");
        Assert.Equal(new[] { ("titan", (int?)2000), ("gold", (int?)3500) },
            schiff.Select(v => (v.Erz.Schluessel, v.Signatur)));
        var hand = Assert.Single(Katalog.VorkommenAn(daymar, "fps"));
        Assert.Equal((50.0, 2000), (hand.Chance, hand.Signatur));
        Assert.Equal(3, Katalog.VorkommenAn(daymar, null).Count);
        // Station has no signal context, so its single entry has no signature.
        Assert.Null(Assert.Single(Katalog.VorkommenAn(Katalog.FindeOrt("station"))).Signatur);

        // Aberdeen, whose only ore copper has no surface signal, and Station, which has no
        // context, are expected to be left out.
        Assert.Equal(new[] { "daymar", "grube", "yela" }, Katalog.ZerlegbareOrte().Select(o => o.Id));
    }

    [Fact]
    public void MoeglicheWerte_SindDieVielfachenJeSeltenheit()
    {
        // Titan's 2000 gives 2000 through 8000 and gold's 3500 gives 3500 and 7000, merged into
        // one ascending list.
        Assert.Equal(new[] { 2000, 3500, 4000, 6000, 7000, 8000 }, SignatureIdentifier.MoeglicheWerte(Katalog, "surface"));
    }
}
