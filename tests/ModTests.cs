using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Starts the server stand-in once on a free loopback port and runs the built game stand-in against it.
public class GameRun : IDisposable
{
    public Process server;
    public string proxy;
    public string output;

    public GameRun()
    {
        // Port 0 lets the system choose a free port, and the listener stops at once so the server
        // process can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // This one address serves as the server's --urls value and as the game's http_proxy.
        proxy = "http://127.0.0.1:" + port;
        server = Process.Start("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--urls", proxy });
        // Polls every 100 ms. After 100 failed tries the exception filter no longer matches, so
        // the next SocketException escapes and the fixture, with every test using it, fails after
        // about 10 seconds.
        for (int tries = 0; ; tries++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Dispose();
                break;
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(100);
            }
        }
        output = Play("-Alice.u", "-secret.p");
    }

    public string Play(params string[] arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        foreach (string argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }
        start.Environment["http_proxy"] = proxy;
        using Process game = Process.Start(start);
        // Output is read to the end before waiting for exit, so a full output pipe cannot leave
        // the game blocked while this waits.
        string text = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        return text;
    }

    public void Dispose()
    {
        server.Kill();
    }
}

public class ModTests : IClassFixture<GameRun>
{
    GameRun run;

    public ModTests(GameRun run)
    {
        this.run = run;
    }

    [Fact]
    public void ReadsTheLoginFromTheLaunchArguments()
    {
        Assert.Contains("IGN: Alice\n", run.output);
        Assert.Contains("PSWD: [CENSORED]", run.output);
        Assert.DoesNotContain("secret", run.output);
        string dotted = run.Play("-Bob.W.u", "-hunter-2.0.p");
        Assert.Contains("IGN: Bob.W\n", dotted);
        Assert.Contains("Name tag: Bob Wobble\n", dotted);
    }

    [Fact]
    public void CleansTheMainMenu()
    {
        Assert.Contains("OptionsSubMenuSupport: hidden", run.output);
        Assert.Contains("OptionsSubMenuTutorial: hidden", run.output);
    }

    [Fact]
    public void LogsInAndShowsThePlayersData()
    {
        Assert.Contains("Successfully logged in!", run.output);
        Assert.Contains("Name tag: Alice the Bean\nCrowns: 12\nKudos: 3400\n", run.output);
        Assert.Contains("Prefab_UI_TitleScreen: hidden\nPrefab_UI_Menus_TopBar: shown", run.output);
        Assert.Contains("FGPartyButtonAddFriends: hidden\nFGPartyLoadingRoom: hidden\nFGPartyButtonGroupMenu: hidden", run.output);
        // Splitting on the text counts its matches: the two PB_UI_Character lines and the
        // LobbyCharacter line all end in it, giving four pieces and a count of 3.
        Assert.Equal(3, run.output.Split("Character body colour: RGBA(0.98, 0.22, 0.45, 1)").Length - 1);
    }

    [Fact]
    public void SpawnsAColouredFallGuyInTipToe()
    {
        Assert.Contains("FallGuy at (0, 67.1, -13.3), body colour: RGBA(0.98, 0.22, 0.45, 1)", run.output);
        Assert.Contains("Local player: True, controlled locally: True", run.output);
        Assert.Contains("Input enabled: True, accepting input: True, player index: 0", run.output);
        Assert.Contains("Camera on FallGuy at (0, 67.1, -13.3)", run.output);
        Assert.Contains("IntroCams hidden: True", run.output);
        Assert.Contains("Cursor: Locked, visible: False", run.output);
        Assert.EndsWith("Left Tip Toe.\n", run.output);
    }

    [Fact]
    public void QuitsWhenTheLoginFails()
    {
        // The host prints 'The game quit.' only after Application.Quit has been called, and then
        // returns before any 'Name tag:' line.
        string wrongPassword = run.Play("-Alice.u", "-wrong.p");
        Assert.Contains("Failed to log in.", wrongPassword);
        Assert.EndsWith("The game quit.\n", wrongPassword);
        Assert.DoesNotContain("Name tag:", wrongPassword);
        string noArguments = run.Play();
        Assert.Contains("No launch arguments?!?!?!", noArguments);
        Assert.EndsWith("The game quit.\n", noArguments);
    }
}
