using System;
using System.Threading;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Helpers;
using SongsDB.StandIn;

/// <summary>
/// Starts the back end on this machine. The player isn't here, so the start does the host's
/// part: it hands the player stand-in from stubs/ to the controller.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("Usage: mono Example.exe <player database file> <equalizer presets folder>");
            return 2;
        }

        LogHelper.Init();
        var server = MMRS.Instance;
        server.Controller.SDBA = new StandInApplication(args[0], args[1]);
        Console.WriteLine("Listening on port " + server.Settings.Port + ": " + server.Servers.TcpStatus);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
