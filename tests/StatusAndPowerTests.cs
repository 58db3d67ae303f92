using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace VelneNo.Tests;

public class StatusAndPowerTests
{
    /// <summary>
    /// The clicks run inside Ui.Run so the given steps can answer the confirmation dialog opened by
    /// the menu item.
    /// </summary>
    private static void Power(MainWindow window, string item, params Step[] steps) => Ui.Run(() =>
    {
        Ui.Click(Ui.Get<ActionCircle>(window, "powerButton"));
        var menu = Ui.Get<ContextMenuStrip>(window, "powerMenu");
        // The item is clicked directly after the menu is closed, so no drop-down stays open behind
        // the dialog.
        menu.Close();
        menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
    }, steps);

    [Fact]
    public void OfflineHeaderShowsNoInternetNoBatteryAndNoWeather()
    {
        Ui.Fresh();
        Ui.Settings(s => { s.WeatherCity = "Praha"; s.Tiles.Add(new TileItem("Počasí", "Předpověď", "web", "https://www.chmi.cz/")); });
        using var window = Ui.Start();
        // Header and weather update asynchronously, so both are polled with Until.
        Assert.True(Ui.Until(() => Ui.Get<Label>(window, "internetIndicator").Text == "● Bez internetu"));
        Assert.True(Ui.Until(() => Ui.Tile(window, "Počasí").RuntimeDetail == "Počasí nyní není dostupné"));
        Assert.False(Ui.Get<Label>(window, "batteryIndicator").Visible);
        // The clock must show 24-hour time as two-digit hours and minutes.
        Assert.Matches("^[0-2][0-9]:[0-5][0-9]$", Ui.Get<Label>(window, "clock").Text);
    }

    [Fact]
    public void OnlineHeaderAndWeatherTileGoThroughTheInternetStandIn()
    {
        Ui.Fresh();
        Ui.Settings(s => { s.WeatherCity = "Brno"; s.Tiles.Add(new TileItem("Počasí", "Předpověď", "web", "https://www.chmi.cz/")); });
        string weather = Path.Combine(Ui.StandInState("internet"), "weather.json");
        // The returned proxy is restored in finally so later tests run without the internet again.
        IWebProxy before = Ui.UseInternet();
        try
        {
            // 21.6 shows as 22 and code 0 as "jasno". Below, -3.2 shows as -3.
            File.WriteAllText(weather, "{\"temperature_2m\": 21.6, \"weather_code\": 0}");
            using var window = Ui.Start();
            Assert.True(Ui.Until(() => Ui.Get<Label>(window, "internetIndicator").Text == "● Internet funguje"));
            Assert.True(Ui.Until(() => Ui.Tile(window, "Počasí").RuntimeDetail == "22 °C, jasno · Brno"));
            // Each code expects its sky word. 68 expects the fallback "proměnlivo".
            foreach (var (code, sky) in new[] { (2, "polojasno"), (48, "mlha"), (67, "déšť"), (71, "sněžení"), (82, "přeháňky"), (95, "bouřky"), (68, "proměnlivo") })
            {
                File.WriteAllText(weather, "{\"temperature_2m\": -3.2, \"weather_code\": " + code + "}");
                Ui.Call(window, "RefreshWeatherAsync");
                Assert.True(Ui.Until(() => Ui.Tile(window, "Počasí").RuntimeDetail == "-3 °C, " + sky + " · Brno"), sky);
            }
            // An unknown city must give the unavailable text instead of keeping the previous
            // reading.
            Ui.Get<AppSettings>(window, "settings").WeatherCity = "Kocourkov";
            Ui.Call(window, "RefreshWeatherAsync");
            Assert.True(Ui.Until(() => Ui.Tile(window, "Počasí").RuntimeDetail == "Počasí nyní není dostupné"));
        }
        finally
        {
            WebRequest.DefaultWebProxy = before;
            File.Delete(weather);
        }
    }

    [Fact]
    public void PowerMenuRestartsShutsDownOrQuitsOnlyAfterYes()
    {
        Ui.Fresh();
        Ui.Settings();
        using var window = Ui.Start();
        Power(window, "Vypnout počítač", Ui.Answer("Opravdu chcete vypnout celý počítač?", "Ne"));
        // Messages are pumped for half a second so a command wrongly started after "Ne" would have
        // time to appear.
        Ui.Pump(500);
        Assert.Equal("", Ui.StubCalls);
        Power(window, "Vypnout počítač", Ui.Answer("Opravdu chcete vypnout celý počítač?", "Ano"));
        Assert.True(Ui.Until(() => Ui.StubCalls.Contains("shutdown.exe /s /t 0")));
        Power(window, "Restartovat počítač", Ui.Answer("Opravdu chcete restartovat celý počítač?", "Ano"));
        Assert.True(Ui.Until(() => Ui.StubCalls.Contains("shutdown.exe /r /t 0")));
        Power(window, "Ukončit KlidKlik", Ui.Answer("Opravdu chcete ukončit KlidKlik?", "Ano"));
        // Quitting may either dispose the window or hide it, and both count.
        Assert.True(window.IsDisposed || !window.Visible);
    }

    [Fact]
    public void RemoteHelpStartsSplashtopBesideTheProgramAfterYes()
    {
        Ui.Fresh();
        Ui.Settings();
        // The tool is copied next to the test binaries and deleted again in finally.
        string local = Path.Combine(Ui.Root, "tests", "bin", "Debug", "net48", "SplashtopSOS.exe");
        File.Copy(Path.Combine(Ui.Root, "stubs", "bin", "SplashtopSOS.exe"), local, true);
        try
        {
            using var window = Ui.Start();
            Ui.Menu(window, "Vzdálená pomoc", Ui.Answer("Chcete spustit vzdálenou pomoc?", "Ne"));
            Ui.Menu(window, "Vzdálená pomoc", Ui.Answer("Chcete spustit vzdálenou pomoc?", "Ano"));
            Assert.True(Ui.Until(() => Ui.StubCalls.Contains("SplashtopSOS.exe")));
            // Exactly one recorded call proves the "Ne" answer started nothing.
            Assert.Single(Ui.StubCalls.Trim().Split('\n'));
        }
        finally { File.Delete(local); }
    }

    [Fact]
    public void LogRotatesPastItsLimit()
    {
        Ui.Fresh();
        string log = Path.Combine(Ui.DataDir, "velneno.log");
        File.WriteAllText(log, new string('x', 512001));
        AppDiagnostics.Write("Zkouška", new IOException("chyba disku"));
        // The oversized log must move to ".old" with its length unchanged, and the new entry goes
        // into a fresh log.
        Assert.Equal(512001, new FileInfo(log + ".old").Length);
        Assert.Contains("| Zkouška | System.IO.IOException: chyba disku", File.ReadAllText(log));
    }
}
