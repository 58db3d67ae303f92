using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VelneNo.Tests;

public class LicenceTests
{
    private static void Dates(DateTime installUtc, DateTime lastUtc)
    {
        // LicenseManager.Initialize runs only after both registry dates are written.
        Ui.Fresh(initialize: false);
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\VelneRa\VelneNo"))
        {
            // Dates are stored as tick counts in invariant culture.
            key.SetValue("InstallUtc", installUtc.Ticks.ToString(CultureInfo.InvariantCulture));
            key.SetValue("LastUtc", lastUtc.Ticks.ToString(CultureInfo.InvariantCulture));
        }
        LicenseManager.Initialize();
    }

    [Fact]
    public void FreshProfileStartsAThirtyDayDemo()
    {
        Ui.Fresh();
        // A just-started 30-day demo already shows less than 30 full days left.
        Assert.StartsWith("DEMO  •  zbývá 29 dní, 23 hod.", LicenseManager.Status);
        Assert.False(LicenseManager.Full || LicenseManager.Expired || LicenseManager.TimeIssue);
        Assert.Equal(8, LicenseManager.Limit);
    }

    [Fact]
    public void ClockSetBackShowsTheDateWarningAndTheActivationCard()
    {
        // A last-run time 20 minutes ahead counts as a clock set back, which also ends the demo.
        Dates(DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddMinutes(20));
        Assert.True(LicenseManager.TimeIssue && LicenseManager.Expired);
        Ui.Settings();
        using var window = Ui.Start();
        Assert.StartsWith("DEMO  •  zkontrolujte datum", Ui.Get<Label>(window, "status").Text);
        // With the date problem, no tiles are shown.
        Assert.Empty(Ui.All<TileButton>(window));
        Ui.Run(() => Ui.Press(window, "Aktivovat plnou verzi"), Ui.Answer("DEMO  •  problém s datem a časem", "Zavřít"));
        Assert.Contains("Zkontrolujte datum a čas", Ui.Describe(window));
    }

    [Fact]
    public void TrialEndsThirtyDaysAfterTheEarliestKnownInstall()
    {
        // Installed 31 days ago: one day past the 30-day demo.
        Dates(DateTime.UtcNow.AddDays(-31), DateTime.UtcNow.AddDays(-1));
        Assert.Equal("DEMO SKONČILO  •  aktivujte plnou verzi", LicenseManager.Status);
        Ui.Settings();
        using var window = Ui.Start();
        Assert.Contains("Zkušební doba skončila", Ui.Describe(window));
        Ui.Run(() => Ui.Press(window, "Přidat dlaždici"), Ui.Answer("Aktivovat plnou verzi", "Zavřít"));

        // Clearing the registry does not restart the trial: licence.bin keeps the install date.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\VelneRa");
        // The static flag is reset so Initialize reads the stores again instead of returning
        // early.
        Ui.SetStatic(typeof(LicenseManager), "initialized", false);
        LicenseManager.Initialize();
        Assert.True(LicenseManager.Expired);
    }

    [Fact]
    public void NoSerialCodeActivatesOffline()
    {
        Ui.Fresh();
        // No serial code activates without the online service, and neither does an empty one.
        Assert.False(LicenseManager.Activate("SF2-ABCDE-FGHIJ-KLMNO-PQRST"));
        Assert.False(LicenseManager.Activate(""));
        Assert.False(LicenseManager.Full);
    }

    [Fact]
    public void UnreadableLicenceFileStopsTheStart()
    {
        Ui.Fresh(initialize: false);
        Directory.CreateDirectory(Ui.DataDir);
        File.WriteAllText(Path.Combine(Ui.DataDir, "licence.bin"), "poškozeno");
        Ui.Run(() => Program.Main(new string[0]), Ui.Answer("KlidKlik se nepodařilo spustit:\nSoubor licence.bin není platný", "OK"));
        // The unreadable licence file is left exactly as it was.
        Assert.Equal("poškozeno", File.ReadAllText(Path.Combine(Ui.DataDir, "licence.bin")));
    }
}
