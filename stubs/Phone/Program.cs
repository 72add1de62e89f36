using System;

namespace Stubs
{
    public static class Program
    {
        /// <summary>
        /// Starts the phone with the app, then runs the commands typed on standard input, one a line.
        /// </summary>
        public static void Main()
        {
            var screen = Console.Out;
            var phone = new Phone();
            screen.Write(phone.Do(string.Empty));
            string command;
            while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
                screen.Write(phone.Do(command));
        }
    }
}
