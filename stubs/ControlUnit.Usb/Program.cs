// Stand-in for the engine control unit plugged in over USB (see UsbUnit.cs). Arguments: the link to
// make (default /dev/ttyACM-standin) and --bootloader to start in the bootloader, as a unit that
// does not run (one to restore); --firmware VERSION and --hardware REVISION for a unit of another
// version than the demo unit's 3.2.14 and 9.
using ControlUnit;
using ControlUnit.Usb;

string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
string link = args.FirstOrDefault() is { } first && !first.StartsWith("--") ? first : "/dev/ttyACM-standin";
using var usb = new UsbUnit(link, args.Contains("--bootloader"), new ControlUnitStandIn(Option("--firmware") ?? "3.2.14", Option("--hardware") ?? "9"));
usb.Run();
