using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VelneNo.Tests;

public class TileTests
{
    /// <summary>
    /// Extra changes run in the same callback as the added tile, so they are saved together.
    /// </summary>
    private static MainWindow StartWith(string kind, string target, Action<AppSettings> change = null)
    {
        Ui.Fresh();
        Ui.Settings(s => { s.Tiles.Add(new TileItem("Zkouška", "", kind, target)); change?.Invoke(s); });
        return Ui.Start();
    }

    [Fact]
    public void DocumentsTileOpensTheFolderInExplorer()
    {
        using var window = StartWith("folder", "");
        // The stock Dokumenty tile is clicked, not the added one.
        Ui.Run(() => Ui.Click(Ui.Tile(window, "Dokumenty")));
        string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        // On failure the recorded calls are shown as the message.
        Assert.True(Ui.Until(() => Ui.StubCalls.Contains("explorer.exe " + documents)), Ui.StubCalls);
    }

    /// <summary>
    /// A bare host without a scheme is refused. An existing file that is no program is refused. An
    /// http link for the family call counts as not set.
    /// </summary>
    [Theory]
    [InlineData("folder", "/nenalezena/slozka", "Složka již neexistuje: /nenalezena/slozka")]
    [InlineData("web", "www.example.cz", "Neplatná internetová adresa.")]
    [InlineData("web", "", "ještě nemá nastavený odkaz")]
    [InlineData("app", "/nenalezeny/program.exe", "Program nebo zástupce není dostupný.")]
    [InlineData("app", "/etc/hostname", "Program nebo zástupce není dostupný.")]
    [InlineData("familycall", "http://meet.example.cz/", "Odkaz na videohovor zatím není nastaven.")]
    public void TileThatCannotOpenSaysWhy(string kind, string target, string message)
    {
        using var window = StartWith(kind, target);
        // The step expects a dialog containing this text and closes it with OK.
        Ui.Run(() => Ui.Click(Ui.Tile(window, "Zkouška")), Ui.Answer(message, "OK"));
    }

    [Fact]
    public void FamilyCallTakesTheHttpsLinkFromSettings()
    {
        // Mono here cannot hand a URL to a browser, so a link that passes the checks ends in the
        // program's own "could not open" message rather than in "not set".
        using var window = StartWith("familycall", "", s => s.FamilyCallUrl = "https://meet.example.cz/rodina");
        var seen = Ui.Run(() => Ui.Click(Ui.Tile(window, "Zkouška")), Ui.Answer("Nepodařilo se otevřít „Zkouška“", "OK"));
        Assert.DoesNotContain("není nastaven", seen[0]);
    }

    [Fact]
    public void HelpTileShowsTheSupportPersonAndCopiesThePhone()
    {
        using var window = StartWith("help", "", s => { s.SupportPerson = "Jana Nováková"; s.SupportPhone = "+420 777 123 456"; });
        // The steps run in order: copy the phone, confirm the notice, then start Quick Assist and
        // close the help dialog.
        var seen = Ui.Run(() => Ui.Click(Ui.Tile(window, "Potřebuji pomoc")),
            new Step("Pomoc s počítačem", f => Ui.Press(f, "Telefon pomocníka")),
            Ui.Answer("Telefon pomocníka byl zkopírován", "OK"),
            new Step("Pomoc s počítačem", f => { Ui.Press(f, "Rychlý pomocník Windows"); Ui.Press(f, "Zavřít"); }));
        Assert.Contains("Jana Nováková", seen[0]);
        Assert.Contains("Telefon: +420 777 123 456", seen[0]);
        // The clipboard must hold the phone exactly as stored, spaces included.
        Assert.Equal("+420 777 123 456", Clipboard.GetText());
        Assert.True(Ui.Until(() => Ui.StubCalls.Contains("quickassist.exe")));
    }

    [Fact]
    public void HelpWithoutPhoneSaysItIsNotSet()
    {
        // With no support phone set, the help dialog says so and the phone button gives a notice
        // instead of copying.
        using var window = StartWith("help", "");
        Ui.Run(() => Ui.Click(Ui.Tile(window, "Zkouška")),
            new Step("Telefon na pomoc není zatím nastaven.", f => Ui.Press(f, "Telefon pomocníka")),
            Ui.Answer("Telefon pomocníka zatím není nastaven.", "OK"),
            new Step("Pomoc s počítačem", f => Ui.Press(f, "Zavřít")));
    }
}
