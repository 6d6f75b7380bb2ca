// Stand-in for the engine control unit plugged in over USB (a device these machines lack). socat
// makes a pseudo-terminal linked at the given path (default /dev/ttyACM-standin, where the
// program's USB discoverer looks); what the program writes there reaches the unit through socat's
// standard output, and what the unit sends goes back through socat's standard input. Stopping
// this program closes the pseudo-terminal, as unplugging the unit would.
using System.Diagnostics;
using System.Text;
using ControlUnit;

string link = args.Length > 0 ? args[0] : "/dev/ttyACM-standin";
using var socat = Process.Start(new ProcessStartInfo("socat", $"PTY,link={link},raw,echo=0 STDIO")
{
    RedirectStandardInput = true,
    RedirectStandardOutput = true,
}) ?? throw new InvalidOperationException("socat could not be started");

var toProgram = socat.StandardInput.BaseStream;
using var unit = new ControlUnitStandIn();
unit.Output += text =>
{
    lock (toProgram)
    {
        toProgram.Write(Encoding.ASCII.GetBytes(text));
        toProgram.Flush();
    }
};
unit.Start();

// The pseudo-terminal ends when its last user closes it, so one is kept open here: the program can
// then disconnect and connect again.
while (!File.Exists(link)) { Thread.Sleep(50); }
using var keepOpen = new FileStream(link, FileMode.Open, FileAccess.Read);
Console.Error.WriteLine($"Control unit stand-in on {link}");

// The program sends one command at a time (40 ms apart), so each read is one command.
var fromProgram = socat.StandardOutput.BaseStream;
var buffer = new byte[1024];
int n;
while ((n = fromProgram.Read(buffer, 0, buffer.Length)) > 0)
{
    unit.Receive(Encoding.ASCII.GetString(buffer, 0, n));
}
