using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VelneNo.Tests;

public class AddAndManageTests
{
    private static string[] TileNames(MainWindow window) => Ui.All<TileButton>(window).Select(t => t.TileName).ToArray();

    [Fact]
    public void PresetChooserFiltersAndAddsTheChosenTile()
    {
        Ui.Fresh();
        Ui.Settings();
        using var window = Ui.Start();
        Ui.Run(() => Ui.Press(window, "Přidat dlaždici"), new Step("Co chcete mít na ploše?", f =>
        {
            var area = Ui.All<ComboBox>(f).First();
            var search = Ui.All<TextBox>(f).First();
            var list = Ui.All<ListBox>(f).First();
            // In the demo, the custom-tile button is disabled.
            Assert.False(Ui.All<Button>(f).First(b => b.Text == "Vlastní – plná verze").Enabled);
            area.SelectedItem = "Každý den";
            // The "Každý den" area lists exactly these presets, in this order.
            Assert.Equal(new[] { "Novinky", "Počasí", "Kalendář", "Mapy", "Jízdní řády" }, list.Items.Cast<SeniorPreset>().Select(p => p.Tile.Name));
            search.Text = "žádná taková";
            Assert.Contains("Nic nenalezeno", Ui.Describe(f));
            // The search matches "předpověď" to Počasí even though the name differs, and selects
            // the match.
            search.Text = "předpověď";
            Assert.Equal("Počasí", ((SeniorPreset)list.SelectedItem).Tile.Name);
            Ui.Press(f, "Přidat vybranou");
        }));
        Assert.Equal("Počasí", TileNames(window).Last());
        // The new tile appears last both on screen and in the saved settings.
        Assert.Equal("Počasí", AppSettings.Load().Tiles.Last().Name);
    }

    [Fact]
    public void DuplicateTileIsRefused()
    {
        Ui.Fresh();
        Ui.Settings();
        using var window = Ui.Start();
        Ui.Run(() => Ui.Press(window, "Přidat dlaždici"),
            new Step("Co chcete mít na ploše?", f => { Ui.All<TextBox>(f).First().Text = "Internet"; Ui.Press(f, "Přidat vybranou"); }),
            Ui.Answer("Tuto dlaždici už na ploše máte.", "OK"));
        // The refused duplicate leaves the saved count at the starting six.
        Assert.Equal(6, AppSettings.Load().Tiles.Count);
    }

    [Fact]
    public void NinthTileInTheDemoOffersTileManagement()
    {
        Ui.Fresh();
        // Two more tiles on top of the six make eight, the demo limit. Adding a ninth is then
        // refused.
        Ui.Settings(s => { s.Tiles.Add(new TileItem("Mapy", "", "web", "https://mapy.com/")); s.Tiles.Add(new TileItem("Rádio", "", "web", "https://www.mujrozhlas.cz/")); });
        using var window = Ui.Start();
        Ui.Run(() => Ui.Press(window, "Přidat dlaždici"),
            Ui.Answer("Demoverze umožňuje nejvýše 8 dlaždic", "Ano"),
            Ui.Answer("Správa dlaždic", "Zavřít"));
        // Opening tile management and closing it saves no change.
        Assert.Equal(8, AppSettings.Load().Tiles.Count);
    }

    [Fact]
    public void ManageTilesReordersAndRemovesButEditsOnlyInTheFullVersion()
    {
        Ui.Fresh();
        Ui.Settings();
        using var window = Ui.Start();
        Ui.Menu(window, "Správa dlaždic",
            new Step("Správa dlaždic", f =>
            {
                var list = Ui.All<ListBox>(f).First();
                // Index 3 is Dokumenty. Moving it up swaps it with Fotografie at index 2.
                list.SelectedIndex = 3;
                Ui.Press(f, "Nahoru");
                Assert.Equal(new[] { "Dokumenty", "Fotografie" }, list.Items.Cast<TileItem>().Skip(2).Take(2).Select(t => t.Name));
                // Index 3 now holds Fotografie, the tile removed next.
                list.SelectedIndex = 3;
                Ui.Press(f, "Odebrat");
                // In the demo, Upravit shows only the full-version message and changes nothing.
                Ui.Press(f, "Upravit");
                Ui.Press(f, "Zavřít");
            }),
            Ui.Answer("Opravdu odebrat dlaždici „Fotografie“?", "Ano"),
            Ui.Answer("Vlastní dlaždice jsou dostupné jen v plné verzi.", "OK"));
        var expected = new[] { "Internet", "E-mail", "Dokumenty", "Volání s rodinou", "Potřebuji pomoc" };
        Assert.Equal(expected, TileNames(window));
        Assert.Equal(expected, AppSettings.Load().Tiles.Select(t => t.Name));
    }

    [Fact]
    public void TileEditorBuildsAWebTileWithAPictureAndRefusesBadInput()
    {
        Ui.Fresh();
        string png = Path.Combine(Ui.DataDir, "obrazek.png");
        using (var bitmap = new Bitmap(40, 30)) bitmap.Save(png, ImageFormat.Png);
        using var editor = new TileEditor(null);
        Ui.Run(() => editor.ShowDialog(),
            Ui.Fill("Vlastní dlaždice", "Uložit", " ", "", "https://rodina.example.cz/"),
            Ui.Answer("Vyplňte název dlaždice.", "OK"),
            Ui.Fill("Vlastní dlaždice", "Uložit", "Vnoučata", "Fotky od dětí", "www.example"),
            Ui.Answer("Zadejte celou internetovou adresu", "OK"),
            new Step("Vlastní dlaždice", f => editor.ImportImage(Path.Combine(Ui.DataDir, "licence.bin"))),
            Ui.Answer("Vyberte obrázek PNG, JPG, BMP, GIF nebo ICO.", "OK"),
            new Step("Vlastní dlaždice", f =>
            {
                editor.ImportImage(png);
                Ui.All<TextBox>(f).ElementAt(2).Text = "https://rodina.example.cz/";
                Ui.Press(f, "Uložit");
            }));
        Assert.Equal(DialogResult.OK, editor.DialogResult);
        var tile = editor.Result;
        Assert.Equal(("Vnoučata", "Fotky od dětí", "web", "https://rodina.example.cz/"), (tile.Name, tile.Detail, tile.Kind, tile.Target));
        using var picture = TileImageStore.Load(tile.ImageFile);
        // The 40×30 source is stored at 160×160.
        Assert.Equal(new Size(160, 160), picture.Size);
    }
}
