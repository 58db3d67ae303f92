using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VelneNo.Tests;

public class SettingsAndPinTests
{
    /// <summary>
    /// Finds the check box by its text, so the layout order does not matter.
    /// </summary>
    private static Step Check(string box, bool value) => new Step("Nastavení – KlidKlik", f => Ui.All<CheckBox>(f).First(c => c.Text == box).Checked = value);

    [Fact]
    public void SettingsDialogSavesAndTheWindowFollows()
    {
        Ui.Fresh();
        Ui.Settings(s => { s.KioskMode = true; s.Tiles.Add(new TileItem("Počasí", "Předpověď", "web", "https://www.chmi.cz/")); });
        using var window = Ui.Start();
        Ui.Menu(window, "Změnit oslovení",
            new Step("Nastavení – KlidKlik", f =>
            {
                var boxes = Ui.All<TextBox>(f).ToList();
                boxes[0].Text = "Marie";
                boxes[1].Text = "Brno";
                boxes[2].Text = "https://meet.example.cz/rodina";
                boxes[3].Text = "Jana";
                boxes[4].Text = "777 123 456";
                // "12" is too short: the save is refused, nothing is stored, and the next step
                // retries with "4321".
                boxes[5].Text = "12";
                // Large text and start after login are ticked. Formal address, kiosk and PIN
                // removal are left off.
                foreach (var box in Ui.All<CheckBox>(f)) box.Checked = box.Text != "Vykat (Vítejte…)" && box.Text != "Celá obrazovka (kiosk)" && box.Text != "Odebrat PIN";
                Ui.Press(f, "Uložit");
            }),
            Ui.Answer("PIN musí obsahovat 4 až 8 číslic.", "OK"),
            new Step("Nastavení – KlidKlik", f => { Ui.All<TextBox>(f).ElementAt(5).Text = "4321"; Ui.Press(f, "Uložit"); }));
        Assert.EndsWith(", Marie.", Ui.Get<Label>(window, "greetingHeadline").Text);
        // With formal address off, the greeting uses the informal form.
        Assert.Equal("Vítej u svého počítače.", Ui.Get<Label>(window, "greetingSub").Text);
        Assert.True(Theme.LargeText);
        // With kiosk mode off, the window becomes sizable.
        Assert.Equal(FormBorderStyle.Sizable, window.FormBorderStyle);
        // The weather tile now tries the new city and reports it unavailable.
        Assert.True(Ui.Until(() => Ui.Tile(window, "Počasí").RuntimeDetail == "Počasí nyní není dostupné"));
        var saved = AppSettings.Load();
        Assert.Equal(("Marie", false, true, false, "Brno", "https://meet.example.cz/rodina", "Jana", "777 123 456"),
            (saved.DisplayName, saved.FormalAddress, saved.LargeText, saved.KioskMode, saved.WeatherCity, saved.FamilyCallUrl, saved.SupportPerson, saved.SupportPhone));
        Assert.True(HelperPin.Validate(saved, "4321"));
        // Starting after login is stored as a value under the Run key.
        Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("VelneNo"));

        // The PIN now guards the gear; a wrong one is refused, the right one opens it. Removing
        // the PIN and the start after login goes through the same dialog.
        Ui.Menu(window, "Nastavení",
            Ui.Fill("Zadejte PIN pomocníka", "Odemknout", "1111"),
            Ui.Answer("PIN není správný.", "OK"),
            Ui.Fill("Zadejte PIN pomocníka", "Odemknout", "4321"),
            Check("Odebrat PIN", true),
            Check("Spouštět KlidKlik po přihlášení", false),
            Ui.Answer("Nastavení – KlidKlik", "Uložit"));
        // Removing the PIN saves an empty hash.
        Assert.Equal("", AppSettings.Load().HelperPinHash);
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("VelneNo"));
    }

    [Fact]
    public void CancelledSettingsChangeNothing()
    {
        Ui.Fresh();
        Ui.Settings();
        using var window = Ui.Start();
        Ui.Menu(window, "Nastavení", Ui.Fill("Nastavení – KlidKlik", "Zrušit", "Marie"));
        // Cancel keeps the default name both on disk and in the greeting.
        Assert.Equal("Karle", AppSettings.Load().DisplayName);
        Assert.EndsWith(", Karle.", Ui.Get<Label>(window, "greetingHeadline").Text);
    }

    [Fact]
    public void FiveWrongPinsBlockTheGateForAMinute()
    {
        Ui.Fresh();
        Ui.Settings(s => HelperPin.Hash("4321", out s.HelperPinSalt, out s.HelperPinHash));
        using var window = Ui.Start();
        // Four wrong PINs are each refused. The fifth is not answered, and the next press finds
        // the gate blocked.
        var steps = Enumerable.Range(0, 4).SelectMany(_ => new[] { Ui.Fill("Zadejte PIN pomocníka", "Odemknout", "0000"), Ui.Answer("PIN není správný.", "OK") }).ToList();
        steps.Add(Ui.Fill("Zadejte PIN pomocníka", "Odemknout", "0000"));
        Ui.Run(() => Ui.Press(window, "Přidat dlaždici"), steps.ToArray());
        Ui.Run(() => Ui.Press(window, "Přidat dlaždici"), Ui.Answer("Příliš mnoho pokusů.", "OK"));
    }

    [Theory]
    [InlineData("123")]
    [InlineData("123456789")]
    [InlineData("12a4")]
    [InlineData("١٢٣٤")]
    [InlineData(null)]
    public void PinMustBeFourToEightAsciiDigits(string pin)
    {
        Assert.Throws<ArgumentException>(() => HelperPin.Hash(pin, out _, out _));
    }

    [Fact]
    public void PinValidatesOnlyTheRightPinAgainstAnIntactHash()
    {
        var settings = new AppSettings();
        HelperPin.Hash("12345678", out settings.HelperPinSalt, out settings.HelperPinHash);
        Assert.True(HelperPin.Validate(settings, "12345678"));
        Assert.False(HelperPin.Validate(settings, "12345679"));
        // With a different salt, even the right PIN fails.
        settings.HelperPinSalt = Convert.ToBase64String(new byte[8]);
        Assert.False(HelperPin.Validate(settings, "12345678"));
        // A salt that is not Base64 makes validation return false rather than throw.
        settings.HelperPinSalt = "není base64";
        Assert.False(HelperPin.Validate(settings, "12345678"));
    }
}
