// Stand-in for the phone: starts the app (offline with the argument "offline") and reads the
// user's actions from standard input, one a line, printing the screen after each.
using System;

namespace Phone
{
    static class Program
    {
        static void Main(string[] args)
        {
            var phone = new StandInPhone(args.Length > 0 && args[0] == "offline");
            Console.Write(phone.Screen());
            string action;
            while ((action = Console.ReadLine()) != null)
            {
                Console.Write(phone.Do(action));
            }
        }
    }
}
