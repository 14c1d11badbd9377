// Stands in for Android starting the app on a phone: launches it and turns stdin lines into finger commands on its
// screen, printing the screen whenever the page on top changes (commands in the README).
using System;
using AndroidHost;

using Phone phone = Phone.Start(Console.WriteLine);
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string reply = phone.Run(line);
    if (reply != null)
        Console.WriteLine(reply);
}
