// The device (stand-in for a phone with the app installed): starts the app's MainActivity as Android
// does, then reads touch commands from standard input, one a line, until quit or the end of input,
// printing the screen after each. The first argument is the phone's data folder (./device-data).
using System;
using Android.StandIn;

var screen = Console.Out;
var phone = Phone.Start(() => new AlreLio.Droid.MainActivity(), args.Length > 0 ? args[0] : "device-data");
screen.Write(phone.Screen());
string command;
while (phone.IsRunning && (command = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected)
        screen.WriteLine("> " + command);
    screen.Write(phone.Do(command));
}
phone.Quit();
