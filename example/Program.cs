/*
 * Parses settings from the arguments and environment, printing usage and returning 2 if that
 * fails. Otherwise it starts the host and passes each standard-input line to it until input ends
 * or the game quits, then returns 0.
 */
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = HostSettings.From(args, Environment.GetEnvironmentVariable);
            if (settings == null)
            {
                Console.Error.WriteLine(HostSettings.Usage);
                return 2;
            }
            Host.Start(settings, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Host.Execute(line, Console.Out)) break;
            }
            return 0;
        }
    }
}
