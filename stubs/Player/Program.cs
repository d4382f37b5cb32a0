// The Unity player's part: starts the program at LoginScene and reads typed commands, one a line.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        var player = new HeadAppPlayer();
        Console.Write(player.Start());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(player.Execute(line, out bool quit));
            Console.Out.Flush();
            if (quit) break;
        }
    }
}
