// Stands in for the phone's screen and the user's finger: starts the app on the phone stand-in, prints the screen as
// plain text and takes typed commands, one a line, from stdin (a terminal, a pipe or a here-document).
// Usage: RendaNixHost [properties-file]   (Application.Properties are kept there between starts)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace RendaNixHost
{
    public static class Program
    {
        const string Help = @"Commands (NAME: a view's x:Name or its text; quote words with spaces: ""like this""):
  show                      print the screen again
  type NAME [TEXT]          type TEXT into an entry (replaces its text; no TEXT clears it)
  enter NAME                press the keyboard's return key in an entry
  tap NAME                  tap a button, toolbar item or tappable view
  toggle NAME               flip a switch or check box
  pick NAME ITEM            choose ITEM (its text or number) in a picker; a time (14:30) or date (2024-05-31) in their pickers
  select LIST ROW           tap a row (its number, or a text in it) of a list or grid (LIST: its name, or - for the only one)
  rowtap LIST ROW BUTTON    tap a button (its name, text or column) or context-menu item in a row of a list or grid
  answer [BUTTON]           answer the alert, action sheet or fingerprint prompt (BUTTON: its text or number)
  finger yes|no             answer the fingerprint prompt: the finger is recognised or not
  back                      the phone's back button
  menu [ITEM]               open the menu and tap ITEM in it
  tab NAME                  open a tab
  gps LAT LON | gps off     set the phone's position, or switch location off
  wait SECONDS              let time pass (timers)
  help                      this list
  quit                      leave (so does the end of the input)";

        public static int Main(string[] args)
        {
            string file = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RendaNixHost", "properties.json");
            var phone = Phone.Start(() => new RendaNix.App(), file);
            Console.WriteLine("(the phone stand-in: type help for the commands)");
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (line == "quit") break;
                Console.Write(Run(phone, line));
            }
            phone.Stop();
            return 0;
        }

        /* Runs one command line and returns what the screen shows after it. */
        public static string Run(Phone phone, string line)
        {
            var w = new List<string>();
            foreach (Match m in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
                w.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            string A(int i) => i < w.Count ? w[i] : null;
            string Rest(int i) => i < w.Count ? string.Join(" ", w.GetRange(i, w.Count - i)) : null;
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "help": return Help + "\n";
                    case "show": break;
                    case "type": phone.Type(A(1), Rest(2) ?? ""); break;
                    case "enter": phone.Enter(A(1)); break;
                    case "tap": phone.Tap(Rest(1)); break;
                    case "toggle": phone.Toggle(Rest(1)); break;
                    case "pick": phone.Pick(A(1), Rest(2)); break;
                    case "select": phone.Select(A(1), Rest(2)); break;
                    case "rowtap": phone.TapInRow(A(1), A(2), Rest(3)); break;
                    case "answer": phone.Answer(Rest(1)); break;
                    case "finger": phone.Answer(A(1) == "yes" ? "recognised" : "not recognised"); break;
                    case "back": phone.Back(); break;
                    case "menu": phone.Menu(Rest(1)); break;
                    case "tab": phone.Tab(Rest(1)); break;
                    case "gps":
                        if (A(1) == "off") phone.Gps(null, null);
                        else phone.Gps(double.Parse(A(1), CultureInfo.InvariantCulture), double.Parse(A(2), CultureInfo.InvariantCulture));
                        break;
                    case "wait": phone.Wait(TimeSpan.FromSeconds(double.Parse(A(1) ?? "1", CultureInfo.InvariantCulture))); break;
                    default: return "unknown command (help lists them)\n";
                }
            }
            catch (Exception e) when (e is PhoneException || e is FormatException || e is ArgumentNullException)
            {
                return "?? " + e.Message + "\n";
            }
            return phone.Screen();
        }
    }
}
