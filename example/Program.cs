/*
 * Drives the app from the console: it prints the current screen, then applies each command line
 * through Phone until input ends, pausing half a second and reprinting the screen after every one.
 */
using Example;

var phone = new Phone();
Console.WriteLine(string.Join('\n', phone.Screen()));
while (Console.ReadLine() is { } line)
{
    // Splits at the first space only, so "type 2 hello world" gives command "type" and rest "2
    // hello world", and a line with no space is all command.
    var (command, rest) = line.IndexOf(' ') is var space and >= 0 ? (line[..space], line[(space + 1)..]) : (line, "");
    switch (command)
    {
        case "tap":
            if (!phone.Tap(rest))
                Console.WriteLine($"Nothing to tap: {rest}");
            break;
        case "type":
            var number = rest.Split(' ', 2);
            phone.Type(int.Parse(number[0]), number.Length > 1 ? number[1] : "");
            break;
        case "back":
            phone.Back();
            break;
        case "show":
            break;
        default:
            Console.WriteLine("Commands: tap TEXT, type N TEXT, type N, back, show");
            break;
    }
    Thread.Sleep(500);
    Console.WriteLine(string.Join('\n', phone.Screen()));
}
