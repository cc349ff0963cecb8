// Stand-in for the phone: starts the tracker app and reads a user's commands from the keyboard.
using System;

namespace Balloons.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine(AppHost.Help);
            var host = AppHost.Start(Console.WriteLine);
            string line;
            while (!host.Closed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0 && host.Command(line) is string problem)
                    Console.WriteLine(problem);
            }
        }
    }
}
