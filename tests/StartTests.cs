using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VelneNo.Tests;

public class StartTests
{
    [Fact]
    public void MainWindowShowsTheSavedTilesGreetingAndDemoStatus()
    {
        Ui.Fresh();
        // The first stock tile is removed, so the window must follow the saved tiles rather than
        // the stock list.
        Ui.Settings(s => s.Tiles.RemoveAt(0));
        using var window = Ui.Start();
        Assert.Equal(new[] { "E-mail", "Fotografie", "Dokumenty", "Volání s rodinou", "Potřebuji pomoc" }, Ui.All<TileButton>(window).Select(t => t.TileName));
        Assert.EndsWith(", Karle.", Ui.Get<Label>(window, "greetingHeadline").Text);
        Assert.StartsWith("DEMO  •  zbývá 29 dní", Ui.Get<Label>(window, "status").Text);
        // The tile grid starts below the section row rather than under it.
        Assert.True(Ui.Tile(window, "E-mail").Parent.Top >= Ui.Get<Panel>(window, "section").Bottom);
    }

    [Fact]
    public void InstallSwitchWritesTheLicenceStateAndExits()
    {
        Ui.Fresh(initialize: false);
        // The built assembly runs under mono in its own process because the switch is expected to
        // end the program.
        var start = new ProcessStartInfo("mono", "\"" + typeof(MainWindow).Assembly.Location + "\" --init-install") { UseShellExecute = false };
        using var process = Process.Start(start);
        // The 30 second limit stops a hanging process from blocking the run.
        Assert.True(process.WaitForExit(30000));
        Assert.Equal(0, process.ExitCode);
        Assert.True(File.Exists(Path.Combine(Ui.DataDir, "licence.bin")));
    }
}
