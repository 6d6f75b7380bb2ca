// Stand-in for the engine control unit plugged in over USB (see UsbUnit.cs). Arguments: the link to
// make (default /dev/ttyACM-standin) and --bootloader to start in the bootloader, as a unit that
// does not run (one to restore).
using ControlUnit.Usb;

string link = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "/dev/ttyACM-standin";
using var usb = new UsbUnit(link, args.Contains("--bootloader"));
usb.Run();
