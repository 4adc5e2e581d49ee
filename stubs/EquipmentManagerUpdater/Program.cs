// Stand-in for the Equipment Manager updater, which the disclaimer page's CHECK FOR UPDATES starts
// as "EquipmentManagerUpdater.exe /checknow". The real updater is not part of this code; this one
// only says what it was asked, and that it has no update server to ask.
using System;

namespace EquipmentManagerUpdater
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Equipment Manager updater (stand-in)");
            Console.WriteLine("Asked: {0}", args.Length > 0 ? string.Join(" ", args) : "(no arguments)");
            Console.WriteLine("This stand-in has no update server to ask, so no update was looked for.");
            Console.WriteLine("Press Enter to close.");
            Console.ReadLine();
        }
    }
}
