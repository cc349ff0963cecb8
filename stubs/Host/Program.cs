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
            var close = Common.Closed;
            Common.Closed = () => { close(); Environment.Exit(0); };
            string line;
            while (!host.Closed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0 && host.Command(line) is string problem)
                    Console.WriteLine(problem);
            }
        }
    }
}
