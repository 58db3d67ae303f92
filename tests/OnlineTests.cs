using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VelneNo.Tests;

public class OnlineTests
{
    private static MainWindow Start()
    {
        Ui.Fresh();
        Ui.UseService();
        Ui.Settings();
        return Ui.Start();
    }

    private static Step Wait(string expect, string text, string then) => new Step(expect, f =>
    {
        // On timeout, the assertion message is the form's description, which shows what the dialog
        // displayed.
        Assert.True(Ui.Until(() => Ui.Describe(f).Contains(text)), Ui.Describe(f));
        // A null button closes the form instead of pressing anything.
        if (then == null) f.Close(); else Ui.Press(f, then);
    });

    [Fact]
    public void ManualUpdateCheckFindsTheCurrentVersion()
    {
        using var window = Start();
        Ui.Menu(window, "Zkontrolovat aktualizace", Ui.Answer("Máte aktuální verzi KlidKlik.", "OK"));
    }

    [Fact]
    public void FailedUpdateCheckIsReportedOnlyWhenAskedFor()
    {
        using var window = Start();
        // Points the service at a local address where the check cannot succeed.
        File.WriteAllText(Path.Combine(Ui.DataDir, "license-api-url.txt"), "https://localhost:9");
        // A check nobody asked for shows no message. No answer step is given, and the pump only
        // gives it time to fail.
        Ui.Run(() => { PrimaUpdate.Check(window, false); Ui.Pump(3000); });
        // A requested check reports the same failure.
        Ui.Run(() => PrimaUpdate.Check(window, true), Ui.Answer("Aktualizaci se nepodařilo ověřit nebo stáhnout.", "OK"));
    }

    [Fact]
    public void FeedbackReachesTheServiceOnlyWhenValid()
    {
        using var window = Start();
        Ui.Menu(window, "Napsat autorovi",
            new Step("Napsat autorovi", f => { Ui.All<TextBox>(f).First().Text = "Krátké"; Ui.Press(f, "Odeslat zprávu"); }),
            Ui.Answer("Napište prosím alespoň osm znaků.", "OK"),
            new Step("Napsat autorovi", f => { Ui.All<TextBox>(f).First().Text = "Dlaždice s počasím mi chybí."; Ui.All<TextBox>(f).Last().Text = "marie@"; Ui.Press(f, "Odeslat zprávu"); }),
            Ui.Answer("E-mail pro odpověď není platný.", "OK"),
            new Step("Napsat autorovi", f => { Ui.All<TextBox>(f).Last().Text = "marie@example.cz"; Ui.Press(f, "Odeslat zprávu"); }),
            Ui.Answer("Děkujeme! Server převzal zprávu", "OK"));
        // Only the third, valid message reaches the service, together with the version.
        Assert.Contains("\"message\": \"Dlaždice s počasím mi chybí.\", \"email\": \"marie@example.cz\", \"version\": \"0.2.21\"", Ui.Outbox);
        // The too-short message is refused before sending.
        Assert.DoesNotContain("Krátké", Ui.Outbox);
    }

    [Fact]
    public void PurchaseCreatesAnOrderThatStaysUnpaid()
    {
        using var window = Start();
        Ui.Menu(window, "Zakoupit KlidKlik – 590 Kč",
            Ui.Fill("KlidKlik bez omezení", "Zaplatit 590 Kč", "Marie <marie@example.cz>"),
            Ui.Answer("Zadejte platnou e-mailovou adresu.", "OK"),
            Ui.Fill("KlidKlik bez omezení", "Zaplatit 590 Kč", "marie@example.cz"),
            new Step("KlidKlik bez omezení", f =>
            {
                // Mono cannot open a browser here: the dialog says so and keeps the order.
                Assert.True(Ui.Until(() => Ui.All<Button>(f).First(b => b.Text == "Ověřit platbu").Enabled), Ui.Describe(f));
                Ui.Press(f, "Ověřit platbu");
            }),
            Wait("KlidKlik bez omezení", "Platba ještě není potvrzena.", "Zavřít"));
        // Without a confirmed payment, the order stays unpaid and the full version stays off.
        Assert.False(LicenseManager.Full);
    }

    [Fact]
    public void MadeUpCodeIsRefusedOfflineThenOnline()
    {
        using var window = Start();
        Ui.Menu(window, "Aktivovat plnou verzi",
            Ui.Answer("Aktivovat plnou verzi", "Aktivovat"),
            Ui.Answer("Zadejte sériové číslo.", "OK"),
            Ui.Fill("Aktivovat plnou verzi", "Aktivovat", "SF2-ABCDE-FGHIJ-KLMNO-PQRST"),
            Ui.Fill("Aktivovat zakoupenou licenci", "Aktivovat", "marie@example.cz"),
            Wait("Aktivovat zakoupenou licenci", "Licenční služba", null),
            Wait("Aktivovat plnou verzi", "Sériové číslo se nepodařilo ověřit.", "Zavřít"));
        // After the online refusal, the full version stays off.
        Assert.False(LicenseManager.Full);
    }
}
