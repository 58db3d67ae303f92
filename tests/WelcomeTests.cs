/*
 * Drives the first-start welcome flow through the Ui helpers. Each test resets state with
 * Ui.Fresh, optionally seeds settings, starts the window with scripted dialog answers, then checks
 * the greeting label or the saved AppSettings. A repeated Start with no answers checks that a
 * one-time prompt stays away.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace VelneNo.Tests;

public class WelcomeTests
{
    /// <summary>
    /// Picks the expected greeting by local hour: 4–8, 9–11, 12–17, and all other hours; hour 10
    /// gives "Dobré dopoledne".
    /// </summary>
    private static string Greeting()
    {
        int hour = DateTime.Now.Hour;
        return hour >= 4 && hour < 9 ? "Dobré ráno" : hour >= 9 && hour < 12 ? "Dobré dopoledne" : hour >= 12 && hour < 18 ? "Dobré odpoledne" : "Dobrý večer";
    }

    [Fact]
    public void FirstStartAsksForTheNameAndGreetsWithIt()
    {
        Ui.Fresh();
        // The input " Karle, " must be saved as "Karle", so the spaces and trailing comma are
        // trimmed.
        using var window = Ui.Start(Ui.Fill("Jak vám máme říkat?", "Pokračovat", " Karle, "));
        Assert.Equal(Greeting() + ", Karle.", Ui.Get<Label>(window, "greetingHeadline").Text);
        var saved = AppSettings.Load();
        Assert.Equal("Karle", saved.DisplayName);
        Assert.True(saved.WelcomeCompleted);
    }

    [Fact]
    public void BlankNameIsRefusedAndLaterKeepsNoName()
    {
        Ui.Fresh();
        // ", ." counts as blank, so a refusal notice comes first and then the name prompt again.
        using var window = Ui.Start(
            Ui.Fill("Jak vám máme říkat?", "Pokračovat", ", ."),
            Ui.Answer("Napište své oslovení, nebo zvolte Teď ne.", "OK"),
            Ui.Answer("Jak vám máme říkat?", "Teď ne"));
        // With no name, the headline is just the greeting and a period.
        Assert.Equal(Greeting() + ".", Ui.Get<Label>(window, "greetingHeadline").Text);
        var saved = AppSettings.Load();
        Assert.Equal("", saved.DisplayName);
        Assert.True(saved.WelcomeCompleted && saved.NameReminderShown);
    }

    [Fact]
    public void NameReminderComesOnceForAWelcomeWithoutName()
    {
        Ui.Fresh();
        Ui.Settings(s => { s.DisplayName = ""; s.NameReminderShown = false; });
        using (Ui.Start(Ui.Answer("Jak vám máme říkat?", "Teď ne"))) { }
        Assert.True(AppSettings.Load().NameReminderShown);
        using (Ui.Start()) { }
    }

    [Fact]
    public void RenameNoticeComesOnceForAnExistingSettingsFile()
    {
        Ui.Fresh();
        Ui.Settings();
        // Deleting the marker file makes existing settings trigger the rename notice again.
        File.Delete(Path.Combine(Ui.DataDir, "klidklik-rebrand-0219.ok"));
        using (Ui.Start(Ui.Answer("VelneNo se nyní jmenuje KlidKlik", "OK"))) { }
        using (Ui.Start()) { }
    }
}
