// Stand-in for the engine control unit's bootloader (a device these machines lack): the SAM-BA
// monitor of a SAMD21 with an 8 KB bootloader and the application from 0x2000. It keeps the flash
// bytes and an SRAM, loads SRAM by XMODEM-CRC ('S'), copies SRAM to flash ('Y'), erases ('X'),
// answers the CRC-16 of a flash range ('Z'), switches to binary mode ('N') and resets when the
// reset request is written into the AIRCR register ('W').
using System.Globalization;
using System.Text;

namespace ControlUnit.Usb;

public class SamBaMonitor
{
    public const int APPLICATION_START = 0x2000;
    private const uint SRAM_START = 0x20000000;
    private const uint AIRCR = 0xE000ED0C, AIRCR_SYSRESETREQ = 0x05FA0004;
    private const byte SOH = 0x01, EOT = 0x04, ACK = 0x06, CAN = 0x18;
    private const int PACKET_LENGTH = 133;

    /// <summary>The 256 KB flash; erased bytes are 0xFF.</summary>
    public byte[] Flash { get; } = Enumerable.Repeat((byte)0xFF, 0x40000).ToArray();
    private readonly byte[] sram = new byte[0x8000];

    /// <summary>Raised with each reply.</summary>
    public event Action<byte[]> Output;
    /// <summary>Raised on reset with the application area up to its last programmed byte.</summary>
    public event Action<byte[]> Reset;

    private bool terminalMode = true;
    private char command;
    private uint number, address, copySource;
    // While an XMODEM load runs: where the next packet goes, how many bytes are still awaited and
    // the packet bytes received so far.
    private uint loadAddress;
    private int loadLeft = -1;
    private byte loadSequence;
    private readonly List<byte> packet = new();

    public void Receive(byte[] data)
    {
        foreach (byte b in data)
        {
            if (loadLeft >= 0) { ReceiveXmodem(b); }
            else if (b == '#') { Execute(); }
            else if (Uri.IsHexDigit((char)b)) { number = (number << 4) | uint.Parse(((char)b).ToString(), NumberStyles.HexNumber); }
            else if (b == ',') { address = number; number = 0; }
            else if (b > ' ') { command = (char)b; number = 0; address = 0; }
        }
    }

    private void Execute()
    {
        if (terminalMode) { Send("\n\r"); }
        switch (command)
        {
            case 'N':
                if (!terminalMode) { Send("\n\r"); }
                terminalMode = false;
                break;
            case 'X':
                Array.Fill(Flash, (byte)0xFF, (int)number, Flash.Length - (int)number);
                Send("X\n\r");
                break;
            case 'S':
                // XMODEM-CRC receiver: 'C' asks the sender for packets with a CRC-16.
                (loadAddress, loadLeft, loadSequence) = (address - SRAM_START, (int)number, 1);
                Send("C");
                break;
            case 'Y':
                if (number == 0) { copySource = address - SRAM_START; }
                else { Array.Copy(sram, copySource, Flash, address, number); }
                Send("Y\n\r");
                break;
            case 'Z':
                Send($"Z{Crc16(Flash.AsSpan((int)address, (int)number)):X8}#\n\r");
                break;
            case 'W':
                if (address == AIRCR && number == AIRCR_SYSRESETREQ) { DoReset(); return; }
                break;
        }
        command = '\0';
        number = address = 0;
        if (terminalMode) { Send(">"); }
    }

    private void ReceiveXmodem(byte b)
    {
        if (packet.Count == 0 && b == EOT)
        {
            loadLeft = -1;
            Send([ACK]);
            return;
        }
        packet.Add(b);
        if (packet.Count < PACKET_LENGTH) { return; }

        var data = packet.Skip(3).Take(128).ToArray();
        bool good = packet[0] == SOH && packet[1] == loadSequence && packet[2] == (byte)~loadSequence &&
                    Crc16(data) == (packet[131] << 8 | packet[132]);
        packet.Clear();
        if (!good)
        {
            // The transfer ends; the sender gives up on CAN.
            loadLeft = -1;
            Send([CAN]);
            return;
        }
        Array.Copy(data, 0, sram, loadAddress, Math.Min(128, loadLeft));
        loadAddress += 128;
        loadLeft = Math.Max(0, loadLeft - 128);
        loadSequence++;
        Send([ACK]);
    }

    private void DoReset()
    {
        (terminalMode, command, number, address, loadLeft) = (true, '\0', 0, 0, -1);
        int end = Flash.Length;
        while (end > APPLICATION_START && Flash[end - 1] == 0xFF) { end--; }
        Reset?.Invoke(Flash[APPLICATION_START..end]);
    }

    /// <summary>CRC-16 with polynomial 0x1021 and initial value 0 (XMODEM), as the monitor's 'Z' gives.</summary>
    private static ushort Crc16(ReadOnlySpan<byte> data)
    {
        ushort crc = 0;
        foreach (byte b in data)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)(crc << 1 ^ 0x1021) : (ushort)(crc << 1);
            }
        }
        return crc;
    }

    private void Send(string text) => Send(Encoding.ASCII.GetBytes(text));

    private void Send(byte[] bytes) => Output?.Invoke(bytes);
}
