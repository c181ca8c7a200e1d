using System;
using System.Linq;

/// <summary>
/// The start: dotnet run --project example [-- --editor] [-- --scene Golem], then one command a line
/// on standard input (see the README).
/// </summary>
public static class Program {
    public static void Main(string[] args) {
        int scene = Array.IndexOf(args, "--scene");
        Host.Start(args.Contains("--editor"), scene >= 0 ? args[scene + 1] : null);
        string line;
        while ((line = Console.ReadLine()) != null) Host.Run(line);
    }
}
