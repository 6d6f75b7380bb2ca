using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication.Protocol;
using SparkLibrary.NET;

namespace TalmeLia;

/// <summary>
/// Writes a firmware image through the SAM-BA monitor of a SAMD unit's bootloader: binary mode, erase
/// of the application area, each block loaded into the SRAM buffer by XMODEM-CRC and copied to
/// flash, page 0 last and only after the CRC of the rest matches, then a reset. A subclass puts the
/// unit into its bootloader, links to it (SambaLink) and calls StartEraseAndWrite.
/// </summary>
public abstract class FirmwareUpdaterSAMD : FirmwareUpdaterBase
{
    protected UpgradeState upgradeState = UpgradeState.IDLE;

    public override event EventHandler<double> UpdateProgressed;
    public override event EventHandler<FirmwareUpdaterBase.FirmwareUpdateFinishedArgs> UpdateFinished;

    // SAM-BA monitor commands; each ends with '#', and in binary mode ("N#") each reply ends with
    // "\n\r". A lone '#' is answered in terminal mode, which the monitor starts in.
    protected readonly byte[] SAMBA_MSG_OPEN = Encoding.ASCII.GetBytes("#");
    protected readonly byte[] SAMBA_MSG_GETVERSION = Encoding.ASCII.GetBytes("V#");
    protected readonly byte[] SAMBA_MSG_SETBINARYMODE = Encoding.ASCII.GetBytes("N#");
    // Erases the flash from the application start (after the 8 KB bootloader) to its end.
    protected readonly byte[] SAMBA_MSG_ERASEFLASH = Encoding.ASCII.GetBytes("X00002000#");
    // Writes SYSRESETREQ with its key into the Cortex-M0+ AIRCR register.
    protected readonly byte[] SAMBA_MSG_RESET = Encoding.ASCII.GetBytes("WE000ED0C,05FA0004#");
    protected readonly byte[] SAMBA_MSG_REPLY = Encoding.ASCII.GetBytes("\n\r");
    // XMODEM control bytes; 'C' asks for the CRC-16 variant.
    protected readonly byte SOH = 0x01;
    protected readonly byte EOT = 0x04;
    protected readonly byte ACK = 0x06;
    protected readonly byte CAN = 0x18;
    protected readonly byte CCHAR = (byte)'C';
    // SAMD21: the SRAM area above the monitor's own data that host tools load into, 64-byte flash
    // pages, 4 KB loaded per block.
    protected readonly long SRAM_BUFFER = 0x20005000;
    protected readonly int PAGE_SIZE = 64;
    protected readonly int BLOCK_SIZE = 4096;
    /// <summary>
    /// Bytes written at once while an XMODEM packet is sent.
    /// </summary>
    protected int MTU_PAYLOAD;
    private string debugStr;

    /// <summary>
    /// The link to the unit's bootloader.
    /// </summary>
    protected abstract DeviceCommunicator SambaLink { get; }

    protected async void StartEraseAndWrite()
    {
        try
        {
            upgradeState = UpgradeState.FLASHING;

            await SambaLink.SendDataAndWait(new ClientMessage { Data = SAMBA_MSG_OPEN }, TimeSpan.FromSeconds(1), CancellationToken.None);

            debugStr = "";

            debugStr += "Setting Binary Mode " + Encoding.ASCII.GetString(SAMBA_MSG_SETBINARYMODE) + "...\n\r";
            Logging.LogDebug("Setting Binary Mode...");
            var r = await SambaLink.SendDataAndWait(new ClientMessage { Data = SAMBA_MSG_SETBINARYMODE }, TimeSpan.FromSeconds(2), CancellationToken.None);
            if (r == null) throw new Exception("Set Binary Mode failed");
            debugStr += "Reply " + System.BitConverter.ToString(r.Data) + "\n\r";

            debugStr += "Erase " + Encoding.ASCII.GetString(SAMBA_MSG_ERASEFLASH) + "...\n\r";
            Logging.LogDebug("Erasing flash...");
            r = await SambaLink.SendDataAndWait(new ClientMessage { Data = SAMBA_MSG_ERASEFLASH }, TimeSpan.FromSeconds(30), CancellationToken.None);
            if (r == null) throw new Exception("Erase Flash failed");

            var str = Encoding.UTF8.GetString(r.Data).Trim();
            if (str != "X") throw new Exception("Wrong reply after Erase");
            debugStr += "Reply " + System.BitConverter.ToString(r.Data) + "\n\r";
            
            double progress = 0;
            int blockCount = (FirmwareData.Length - PAGE_SIZE + BLOCK_SIZE - 1) / BLOCK_SIZE;
            // Page 0 is skipped here and written only after the CRC matches, so an interrupted or
            // corrupt transfer never leaves a first page pointing at a partial image.
            for (var i = PAGE_SIZE; i < FirmwareData.Length; i += BLOCK_SIZE)
            {
                // size of this block (max BLOCK_SIZE)
                var blockLen = Math.Min(BLOCK_SIZE, FirmwareData.Length - i);

                // allocate a buffer that is a multiple of PAGE_SIZE
                var padded = (blockLen + PAGE_SIZE - 1) / PAGE_SIZE * PAGE_SIZE;
                var block = new byte[padded];
                // Padding bytes stay at the erased value, so rounding a short last block up to a
                // whole page writes nothing new past the image.
                Array.Fill(block, (byte)0xFF);                    // flash erased = 0xFF

                // copy the bytes we actually need
                Array.Copy(FirmwareData, i, block, 0, blockLen);

                // write to memory
                var absoluteAddr = (uint)(0x2000 + i);
                await WriteToMemory(block, padded, absoluteAddr);

                UpdateProgressed?.Invoke(this, ++progress / blockCount);
            }
            debugStr += "Write completed\n\r";
            
            // The CRC covers everything after the first page, matching the bytes written in the
            // loop above.
            debugStr += "Verify CRC " + $"Z{(uint)(0x2000 + PAGE_SIZE):X8},{(uint)(FirmwareData.Length - PAGE_SIZE):X8}#" + "...\n\r";
            r = await SambaLink.SendDataAndWait(new ClientMessage { Data = Encoding.ASCII.GetBytes($"Z{(uint)(0x2000 + PAGE_SIZE):X8},{(uint)(FirmwareData.Length - PAGE_SIZE):X8}#") }, TimeSpan.FromSeconds(5), CancellationToken.None);
            if (r == null) throw new Exception("CRC response failed");

            debugStr += "Reply " + System.BitConverter.ToString(r.Data) + "\n\r";
            
            str = Encoding.UTF8.GetString(r.Data).Trim();

            if (str.Length < 2 || str[0] != 'Z')
                throw new Exception("Unexpected CRC response: " + str);

            int idx = str.IndexOf('#');
            // The reply is 'Z', hex digits and an optional '#'; only the low 16 bits are compared,
            // and non-hex text makes uint.Parse throw, which ends in the catch below.
            ushort receivedCRC = (ushort)(uint.Parse((idx > 1 ? str.Substring(1, idx - 1) : str.Substring(1)).Trim(), NumberStyles.HexNumber) & 0xFFFF);

            ushort checkCRC = ComputeCRC(new ReadOnlySpan<byte>(FirmwareData, PAGE_SIZE, FirmwareData.Length - PAGE_SIZE));

            if (receivedCRC != checkCRC)
                throw new Exception("CRC validation failed: " + receivedCRC + " != " + checkCRC );
            else Logging.LogDebug("CRC validation succeeded.");

            // The first page goes in only after the CRC passed.
            Logging.LogDebug("Writing first page...");
            var firstPage = new byte[PAGE_SIZE];
            Array.Fill(firstPage, (byte)0xFF);

            Array.Copy(FirmwareData, 0, firstPage, 0, Math.Min(PAGE_SIZE, FirmwareData.Length));

            await WriteToMemory(firstPage, PAGE_SIZE, 0x2000);

            UpdateProgressed?.Invoke(this, 1);

            Logging.LogDebug("Resetting...");
            // No reply is awaited because the device resets and drops the link.
            await SambaLink.SendData(new ClientMessage { Data = SAMBA_MSG_RESET });

            Logging.LogDebug("Upgrade finished without errors");
            Terminate();
            UpdateFinished?.Invoke(this, new FirmwareUpdaterBase.FirmwareUpdateFinishedArgs());
        }
        catch (Exception ex)
        {
            debugStr += ex.Message + "\n\r";
            Logging.LogError("Error during device upgrade: " + ex.Message);
            Terminate();
            UpdateFinished?.Invoke(this, new FirmwareUpdaterBase.FirmwareUpdateFinishedArgs
            {
                Error = ex
            });
        }
    }

    /// <summary>
    /// Closes the link and raises UpdateFinished with the error (null on success).
    /// </summary>
    protected void Finish(Exception error)
    {
        Terminate();
        UpdateFinished?.Invoke(this, new FirmwareUpdaterBase.FirmwareUpdateFinishedArgs
        {
            Error = error
        });
    }

    // ---------- Write ----------
    private async Task WriteToMemory(byte[] block, int padded, uint offset)
    {
        // The terminator is cleared for raw XMODEM traffic and set back to SAMBA_MSG_REPLY at the
        // end; if an exception is thrown here it is not restored.
        SambaLink.Params.MessageTerminator = null;

        Logging.LogDebug("Writing block (length=" + block.Length + ", padded=" + padded + ", offset=" + offset + ")...");

        // ---------- Load the block into the SRAM buffer ----------
        debugStr += $"Load to Sram S{SRAM_BUFFER:X8},{block.Length:X}#" + "...\n\r";
        var resp = await SambaLink.SendDataAndWait(
            new ClientMessage
            {
                Data = Encoding.ASCII.GetBytes($"S{SRAM_BUFFER:X8},{block.Length:X}#"),
            },
            TimeSpan.FromSeconds(3),
            CancellationToken.None);

        if (resp == null) throw new Exception("Load to Sram failed");
        debugStr += "Reply " + System.BitConverter.ToString(resp.Data) + "\n\r";
        // 'C' is the receiver asking for CRC-mode XMODEM, so the packets below carry a 16-bit CRC
        // rather than a checksum.
        if (Encoding.UTF8.GetString(resp.Data).Trim() != "C") throw new Exception("Wrong reply after Load to Sram");

        // ---------- XMODEM to transfer the block ----------
        int blockCount = (block.Length + 127) / 128;

        for (int index = 0; index < blockCount; index++)
        {
            // The sequence starts at 1 and wraps past 255 to 0.
            byte sequence = (byte)((index + 1) & 0xFF);

            // ----- build the 133‑byte XMODEM packet -----
            // Layout: [SOH][seq][~seq][128‑byte payload][CRC‑hi][CRC‑lo]
            var data = new byte[128];
            // A short tail is zero-padded inside the packet; the flash write length still uses the
            // padded page count.
            Array.Copy(block, index * 128, data, 0, Math.Min(128, block.Length - index * 128));
            ushort crc = ComputeCRC(data);

            byte[] packet = new byte[133];
            packet[0] = SOH;
            packet[1] = sequence;
            packet[2] = (byte)~sequence;
            Array.Copy(data, 0, packet, 3, 128);
            packet[131] = (byte)(crc >> 8);
            packet[132] = (byte)(crc & 0xFF);

            debugStr += $"Sending block {sequence} ({packet.Length} B)...\n\r";
            Logging.LogDebug($"Sending {sequence} ({packet.Length} B)...");
            
            var done = false;
            // send byte array
            for (int toSend = 0; toSend < packet.Length; toSend += MTU_PAYLOAD)
            {
                int payload = Math.Min(MTU_PAYLOAD, packet.Length - toSend);
                var chunk = new ReadOnlyMemory<byte>(packet).Slice(toSend, payload).ToArray();

                done = toSend + payload >= packet.Length;

                debugStr += $"\tSending chunk {toSend}/{packet.Length}...\n\r";

                if (!done)
                {
                    await SambaLink.SendData(new ClientMessage { Data = chunk });
                }
                else
                {
                    // ---------- receive XModem response ----------

                    var r = await SambaLink.SendDataAndWait(
                        new ClientMessage { Data = chunk },
                        TimeSpan.FromSeconds(5),
                        CancellationToken.None);
                    if (r == null) throw new Exception("Write failed");
                    debugStr += "Reply " + System.BitConverter.ToString(r.Data) + "\n\r";
                    // Only the last reply byte is checked, since the reply may carry other bytes
                    // before the ACK or CAN.
                    var ret = r.Data[r.Data.Length - 1];
                    if (ret != ACK)
                    {
                        if (ret == CAN)
                        {
                            throw new Exception("Wrong CRC after Write");
                        }

                        throw new Exception($"Received non-ACK (0x{ret:X2}) after Write");
                    }
                }
            }
        }

        // ---------- send EOT ----------
        var eotReply = await SambaLink.SendDataAndWait(
            new ClientMessage { Data = [EOT] },
            TimeSpan.FromSeconds(5),
            CancellationToken.None);
        if (eotReply == null || eotReply.Data[eotReply.Data.Length - 1] != ACK)
            throw new Exception("XMODEM: EOT non confermato");

        // ---------- Set the SRAM buffer as source ----------
        debugStr += $"Write buffer Y{SRAM_BUFFER:X8},0#...\n\r";
        // The SRAM buffer is set as source first; the next Y command with a flash offset and
        // length copies it to flash.
        var setSourceReply = await SambaLink.SendDataAndWait(
            new ClientMessage
            {
                Data = Encoding.ASCII.GetBytes($"Y{SRAM_BUFFER:X8},0#"),
            },
            TimeSpan.FromSeconds(5),
            CancellationToken.None);

        if (setSourceReply == null) throw new Exception("Write Buffer (set src addr) failed");
        debugStr += "Reply " + System.BitConverter.ToString(setSourceReply.Data) + "\n\r";

        // ---------- Execute WRITE_PAGES to write the buffer data to flash ----------
        debugStr += $"Write data Y{offset:X8},{padded:X}#" + "...\n\r";
        var writePagesReply = await SambaLink.SendDataAndWait(
            new ClientMessage
            {
                 Data = Encoding.ASCII.GetBytes($"Y{offset:X8},{padded:X}#"),
            },
            TimeSpan.FromSeconds(10),
            CancellationToken.None);

        if (writePagesReply == null) throw new Exception("Write Data (SRAM→flash) failed");
        debugStr += "Reply " + System.BitConverter.ToString(writePagesReply.Data) + "\n\r";

        SambaLink.Params.MessageTerminator = SAMBA_MSG_REPLY;
    }

    /// <summary>
    /// This is CRC-16 with polynomial 0x1021 and initial value 0, MSB first, used both for XMODEM
    /// packets and for the device's 'Z' verify reply.
    /// </summary>
    ushort ComputeCRC(ReadOnlySpan<byte> data)
    {
        ushort crc = 0;
        foreach (byte b in data)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0
                    ? (ushort)(crc << 1 ^ 0x1021)
                    : (ushort)(crc << 1);
        }
        return crc;
    }

    protected enum UpgradeState
    {
        IDLE = 0,
        WAIT_CONNECT_FOR_REBOOT = 1,
        WAIT_CONNECT_FOR_WRITE = 2,
        REBOOTING = 3,
        FLASHING = 4,
    }
}
