/*
 * Books one conference from the command line, logging in with the credentials in the telmex
 * configuration section. It then prints the room, PIN, access numbers and booking details that the
 * service returns.
 */
using System;
using System.Globalization;

namespace Telmex
{
    // Books a conference: dotnet run --project example -- <name> <start, e.g. 2027-01-05T10:00> <minutes> <participants>
    public class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Configured: " + TelmexConfigurationSection.IsConfigured());

            var service = new TelmexService();
            // Login() with no arguments uses the configured user and secret. Its result is only
            // printed, so a failed login still goes on to CreateConference.
            Console.WriteLine("Login: " + service.Login() + ", logged in: " + service.IsLoggedIn);

            // Four arguments are needed. The start is parsed with the invariant culture so the
            // same text reads the same on every machine.
            var conference = service.CreateConference(new Conference
            {
                Name = args[0],
                StartsOn = DateTime.Parse(args[1], CultureInfo.InvariantCulture),
                Duration = TimeSpan.FromMinutes(int.Parse(args[2])),
                Participants = int.Parse(args[3])
            });

            Console.WriteLine("Conference \"" + conference.Name + "\": room " + conference.Room + ", PIN " + conference.Pin);
            Console.WriteLine("Access numbers: " + conference.LocalCallPhone + " (local), " + conference.RemoteCallPhone + " (remote)");
            // Duration is the value the service returns, and it can be rounded up: 45 requested
            // minutes come back as one hour.
            Console.WriteLine("Starts " + conference.StartsOn.ToString("yyyy-MM-dd HH:mm") + " for " + conference.Duration + ", " + conference.Participants + " participants");
        }
    }
}
