// Stand-in for the company's web service, which Equipment Manager backs its company details,
// equipment and feedback up to, and which e-mails equipment reminders. It is not that service: it
// keeps its data in memory and sends no mail. Start it with: dotnet run --project stubs/WebService [url]
using System;
using System.Threading;

namespace WebService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://localhost:5080/";

            using (var service = new WebServiceStandIn(url))
            {
                service.Start();
                Console.WriteLine("Web service stand-in listening on {0}; Ctrl+C stops it", url);

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
        }
    }
}
