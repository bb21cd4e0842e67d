// The host: starts the game-server stand-in, loads scene 0 and steps frames on simulated time,
// reading typed commands: tap <path>, type <path> [=] <text>, wait <seconds>, show <path>, drag
// <from x> <from y> <to x> <to y> (a finger drag), back (the Android back key), network off|on, pause,
// resume, quit.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

var dataFolder = args.Length > 0 ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".car-factory");
Directory.CreateDirectory(dataFolder);

var server = new GameServerStandIn();
server.Start();
Environment.SetEnvironmentVariable("GAME_API_URL", server.BaseUrl);
if (Environment.GetEnvironmentVariable("GAME_PING_ADDRESS") == null)
    Environment.SetEnvironmentVariable("GAME_PING_ADDRESS", "127.0.0.1");

Simulation.Reset(dataFolder);
GameStart.Register();
SceneManager.LoadScene(0);
Simulation.Step();
Console.WriteLine("Started. Commands: tap <path>, type <path> [=] <text>, wait <seconds>, show <path>, drag <x1> <y1> <x2> <y2>, back, network off|on, pause, resume, quit");

string line;
while (!Simulation.QuitRequested && (line = Console.ReadLine()) != null)
{
    var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0)
        continue;
    var argument = parts.Length > 1 ? parts[1] : string.Empty;
    switch (parts[0])
    {
        case "tap":
            Console.WriteLine(Simulation.Tap(argument) ? "tapped " + argument : "nothing to tap at " + argument);
            Simulation.Step();
            break;
        case "type":
            // "type <path> = <text>" where the path has spaces, else "type <path> <text>".
            var field = argument.Contains(" = ") ? argument.Split(" = ", 2) : argument.Split(' ', 2);
            Console.WriteLine(Simulation.Type(field[0], field.Length > 1 ? field[1] : string.Empty) ? "typed" : "no field at " + field[0]);
            Simulation.Step();
            break;
        case "wait":
            Simulation.Run(float.Parse(argument, CultureInfo.InvariantCulture));
            Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
            break;
        case "show":
            if (Simulation.Find(argument) == null)
                Console.WriteLine("no object at " + argument);
            else
                foreach (var text in Simulation.Texts(argument))
                    Console.WriteLine(text);
            break;
        case "network":
            Simulation.InternetReachable = argument != "off";
            Simulation.Step();
            break;
        case "drag":
            // drag <from x> <from y> <to x> <to y>, screen pixels.
            var pixels = Array.ConvertAll(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries), number => float.Parse(number, CultureInfo.InvariantCulture));
            Simulation.Drag(new Vector2(pixels[0], pixels[1]), new Vector2(pixels[2], pixels[3]));
            if (Camera.main != null)
                Console.WriteLine("camera at " + Camera.main.transform.localPosition);
            break;
        case "back":
            Simulation.PressKey(KeyCode.Escape);
            Simulation.Step();
            break;
        case "pause":
            Simulation.Pause();
            Simulation.Step();
            break;
        case "resume":
            Simulation.Resume();
            Simulation.Step();
            break;
        case "quit":
            Simulation.Quit();
            break;
        default:
            Console.WriteLine("unknown command: " + parts[0]);
            break;
    }
}
Simulation.Quit();
server.Stop();
