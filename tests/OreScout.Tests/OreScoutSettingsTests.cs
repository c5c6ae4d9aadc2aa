/*
 * Checks that each settings change is written at once and read back by a later load. The test
 * starts from a missing file, which gives the defaults and is not created by loading.
 */
using OreScout.Services;
using Xunit;

namespace OreScout.Tests;

public class OreScoutSettingsTests
{
    [Fact]
    public void Einstellungen_WerdenSofortGeschriebenUndWiedergelesen()
    {
        string pfad = Path.Combine(Directory.CreateTempSubdirectory().FullName, "orescout.json");
        var einst = OreScoutSettings.Laden(pfad);
        Assert.Equal(("", false), (einst.DatenUrl, File.Exists(pfad)));

        Assert.True(einst.Umschalten("titan"));
        Assert.True(einst.Umschalten("gold"));
        Assert.True(einst.Umschalten("kupfer"));
        // Keys are compared without regard to case, so KUPFER removes kupfer and the call returns
        // false.
        Assert.False(einst.Umschalten("KUPFER"));
        einst.Toleranz = 25;
        einst.HudAn = true;
        einst.LetzterOrt = "kessel";

        var neu = OreScoutSettings.Laden(pfad);
        Assert.Equal(new[] { "titan", "gold" }, neu.Merkliste);
        Assert.Equal((25, true, "kessel"), (neu.Toleranz, neu.HudAn, neu.LetzterOrt));
        Assert.True(neu.IstGemerkt("Titan"));
        Assert.False(neu.IstGemerkt("kupfer"));

        // Loading an existing file must leave its text unchanged, even when fields are missing.
        File.WriteAllText(pfad, "{ \"Toleranz\": 5 }");
        OreScoutSettings.Laden(pfad);
        Assert.Equal("{ \"Toleranz\": 5 }", File.ReadAllText(pfad));
    }
}
