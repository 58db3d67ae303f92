using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VelneNo.Tests;

public class SettingsFileTests
{
    /// <summary>
    /// The first element is the local application data folder itself, so Path.Combine joins the
    /// given parts below it.
    /// </summary>
    private static string Local(params string[] parts) => Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) }.Concat(parts).ToArray());

    private static void Write(string path, string xml)
    {
        // File.WriteAllText does not create missing folders, so the parent folder is created
        // first.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, xml);
    }

    [Fact]
    public void SaveAndLoadKeepEveryField()
    {
        Ui.Fresh();
        var settings = new AppSettings { DisplayName = "Marie", FormalAddress = false, KioskMode = false, LargeText = true, WeatherCity = "Brno",
            FamilyCallUrl = "https://meet.example.cz/", SupportPerson = "Jana", SupportPhone = "777", WelcomeCompleted = true, NameReminderShown = true };
        HelperPin.Hash("4321", out settings.HelperPinSalt, out settings.HelperPinHash);
        settings.Tiles = settings.Tiles.Take(2).ToList();
        settings.Tiles[1].ImageFile = Guid.NewGuid().ToString("N") + ".png";
        settings.Save();
        // Two saves of the same data are needed for the comparison below. After them the ".bak"
        // file is expected to hold exactly the text of the settings file.
        settings.Save();
        var loaded = AppSettings.Load();
        Assert.Equal(File.ReadAllText(AppSettings.SettingsPath), File.ReadAllText(AppSettings.SettingsPath + ".bak"));
        // Every public field is compared by reflection, so a newly added field is covered without
        // touching the test. Tiles is compared separately below.
        foreach (var field in typeof(AppSettings).GetFields().Where(f => f.Name != "Tiles"))
            Assert.Equal(field.GetValue(settings), field.GetValue(loaded));
        // Order matters here, and each tile's text, kind, target and image file must survive the
        // round trip.
        Assert.Equal(settings.Tiles.Select(t => t.ToString() + t.Kind + t.Target + t.ImageFile), loaded.Tiles.Select(t => t.ToString() + t.Kind + t.Target + t.ImageFile));
    }

    [Fact]
    public void DamagedFileIsRecoveredFromTheBackupOrRefused()
    {
        Ui.Fresh();
        new AppSettings { DisplayName = "Marie" }.Save();
        new AppSettings { DisplayName = "Karel" }.Save();
        // The main file is left as truncated XML. Load must then take the backup, which holds
        // "Marie" from the earlier save, not "Karel".
        File.WriteAllText(AppSettings.SettingsPath, "<VelneNo><DisplayName>");
        Assert.Equal("Marie", AppSettings.Load().DisplayName);
        // A second load must give the same name, so the recovery holds on repeat and not only
        // once.
        Assert.Equal("Marie", AppSettings.Load().DisplayName);

        File.WriteAllText(AppSettings.SettingsPath, "<VelneNo>");
        // When the backup is unusable too, Load throws InvalidDataException and leaves the damaged
        // main file untouched.
        File.WriteAllText(AppSettings.SettingsPath + ".bak", "<Jiny/>");
        Assert.Throws<InvalidDataException>(() => AppSettings.Load());
        Assert.Equal("<VelneNo>", File.ReadAllText(AppSettings.SettingsPath));
    }

    [Fact]
    public void OlderProductsSettingsAreTakenOver()
    {
        Ui.Fresh();
        // Values missing from the older file keep their stock values, as the e-mail tile at index
        // 1 shows.
        Write(Local("SnadnyPocitac", "nastaveni.xml"), "<Nastaveni><Greeting>Ahoj</Greeting><SupportName>Petr</SupportName><InternetUrl>https://www.google.cz/</InternetUrl><CallUrl>https://meet.example.cz/</CallUrl></Nastaveni>");
        var imported = AppSettings.Load();
        Assert.Equal(("Ahoj", "Petr", "https://www.google.cz/", "https://email.seznam.cz/", "https://meet.example.cz/"),
            (imported.Greeting, imported.SupportPerson, imported.Tiles[0].Target, imported.Tiles[1].Target, imported.Tiles[4].Target));
        // Taking over this older product's file alone writes no settings file. The take-over below
        // does write one.
        Assert.False(File.Exists(AppSettings.SettingsPath));

        Write(Local("VelneRa", "SeniorFlow", "nastaveni.xml"), "<SeniorFlow><DisplayName>Jarko</DisplayName></SeniorFlow>");
        Assert.Equal("Jarko", AppSettings.Load().DisplayName);
        Assert.True(File.Exists(AppSettings.SettingsPath));
    }

    [Fact]
    public void UnknownTilesAreSkippedAndOldStockTilesRewritten()
    {
        Ui.Fresh();
        // Renamed stock tiles are rewritten. The unknown kind "game" and the blank name are
        // dropped. The image path climbing with ".." is not kept.
        Write(AppSettings.SettingsPath, "<VelneNo><Tiles>" +
            "<Tile name='Zprávy' detail='x' kind='web' target='https://www.seznamzpravy.cz/'/>" +
            "<Tile name='Internet' detail='Zprávy a vyhledávání' kind='web' target='https://www.seznam.cz/'/>" +
            "<Tile name='Volání s rodinou' detail='x' kind='web' target='https://meet.google.com/'/>" +
            "<Tile name='Hra' kind='game' target='x'/><Tile name=' ' kind='web'/>" +
            "<Tile name='E-mail' kind='web' target='' image='../venku.png'/></Tiles></VelneNo>");
        var tiles = AppSettings.Load().Tiles;
        Assert.Equal(new[] { "Novinky|Zpravodajství z domova i světa|web", "Internet|Vyhledávání a webové stránky|web", "Volání s rodinou|Zavolat blízkým|familycall", "E-mail||web" },
            tiles.Select(t => t.Name + "|" + t.Detail + "|" + t.Kind));
        // The family call tile ends with an empty target. The empty e-mail target gets the stock
        // address.
        Assert.Equal(("", "https://email.seznam.cz/", ""), (tiles[2].Target, tiles[3].Target, tiles[3].ImageFile));
    }
}
