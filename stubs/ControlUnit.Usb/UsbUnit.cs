// Stand-in for the engine control unit plugged in over USB (a device these machines lack). socat
// makes a pseudo-terminal linked at the given path (default /dev/ttyACM-standin, where the
// program's USB discoverer looks); what the program writes there reaches the unit through socat's
// standard output, and what the unit sends goes back through socat's standard input. Stopping
// this program closes the pseudo-terminal, as unplugging the unit would.
// Like a USB SAM-BA unit, it restarts into its bootloader (SamBaMonitor) when the program opens the
// port at 1200 baud: a pseudo-terminal has one set of terminal settings, which the program sets
// from its end, so the speed is read here from the end kept open. On the bootloader's reset the
// flashed image is saved to a file that the output names, and the unit runs again.
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using ControlUnit;

namespace ControlUnit.Usb;

public sealed class UsbUnit : IDisposable
{
    // Linux termios: c_cflag at offset 8, its speed bits (CBAUD) and the value for 1200 baud.
    private const int CFLAG_OFFSET = 8;
    private const uint CBAUD = 0x100F, B1200 = 9;

    private readonly string link;
    private readonly Process socat;
    private readonly Stream toProgram;
    private readonly ControlUnitStandIn unit;
    private FileStream keepOpen;
    private Timer speedWatch;
    private volatile bool inBootloader;

    public SamBaMonitor Bootloader { get; } = new();

    public UsbUnit(string link, bool startInBootloader, ControlUnitStandIn standIn = null)
    {
        unit = standIn ?? new();
        this.link = link;
        socat = Process.Start(new ProcessStartInfo("socat", $"PTY,link={link},raw,echo=0 STDIO")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        }) ?? throw new InvalidOperationException("socat could not be started");

        toProgram = socat.StandardInput.BaseStream;
        unit.Output += text => { if (!inBootloader) { Send(Encoding.ASCII.GetBytes(text)); } };
        Bootloader.Output += Send;
        Bootloader.Reset += SaveAndRun;
        inBootloader = startInBootloader;
        if (!inBootloader) { unit.Start(); }
    }

    /// <summary>Passes what the program writes to the unit or its bootloader until the link ends.</summary>
    public void Run()
    {
        // The pseudo-terminal ends when its last user closes it, so one is kept open here: the program can
        // then disconnect and connect again.
        while (!File.Exists(link)) { Thread.Sleep(50); }
        keepOpen = new FileStream(link, FileMode.Open, FileAccess.Read);
        speedWatch = new Timer(_ => WatchSpeed(), null, 0, 20);
        Console.Error.WriteLine($"Control unit stand-in on {link}" + (inBootloader ? ", in its bootloader" : ""));

        // The program sends one command at a time (40 ms apart), so each read is one command.
        var fromProgram = socat.StandardOutput.BaseStream;
        var buffer = new byte[1024];
        int n;
        while ((n = fromProgram.Read(buffer, 0, buffer.Length)) > 0)
        {
            if (inBootloader) { Bootloader.Receive(buffer[..n]); }
            else { unit.Receive(Encoding.ASCII.GetString(buffer, 0, n)); }
        }
    }

    private void WatchSpeed()
    {
        var termios = new byte[64];
        if (!inBootloader && tcgetattr((int)keepOpen.SafeFileHandle.DangerousGetHandle(), termios) == 0 &&
            (BitConverter.ToUInt32(termios, CFLAG_OFFSET) & CBAUD) == B1200)
        {
            inBootloader = true;
            unit.Stop();
            Console.Error.WriteLine("Opened at 1200 baud: the unit restarts into its bootloader");
        }
    }

    private void SaveAndRun(byte[] image)
    {
        string file = Path.Combine(Path.GetTempPath(), $"talmelia-flashed-{DateTime.Now:yyyyMMdd-HHmmss-fff}.bin");
        File.WriteAllBytes(file, image);
        Console.Error.WriteLine($"Flashed image saved to {file}");
        inBootloader = false;
        unit.Start();
    }

    private void Send(byte[] bytes)
    {
        lock (toProgram)
        {
            toProgram.Write(bytes);
            toProgram.Flush();
        }
    }

    public void Dispose()
    {
        speedWatch?.Dispose();
        unit.Dispose();
        if (!socat.HasExited) { socat.Kill(); }
        socat.WaitForExit();
        keepOpen?.Dispose();
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int tcgetattr(int fd, byte[] termios);
}
