/*
 * Drives a firmware upgrade over Bluetooth Low Energy through a state machine kept in
 * upgradeState. PerformUpgrade sends a reboot command, OnRebootCompleted waits three seconds and
 * reconnects, and the ConnectionChanged handler, once connected in WAIT_CONNECT_FOR_WRITE,
 * negotiates the MTU and starts erase and write. Errors along the way go to Finish, and Terminate
 * unsubscribes, disconnects and resets the state.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConnectedDevice.NET;
using ConnectedDevice.NET.Communication;
using ConnectedDevice.NET.Communication.Protocol;
using ConnectedDevice.NET.Models;
using Microsoft.Extensions.Logging;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using SparkLibrary.NET;

namespace TalmeLia;

public class FirmwareUpdaterSAMDBle : FirmwareUpdaterSAMD
{
    public BluetoothLowEnergyCommunicator Communicator;

    /// <summary>
    /// Hands the inherited transfer code the BLE communicator, so the erase and write traffic goes
    /// over it.
    /// </summary>
    protected override DeviceCommunicator SambaLink => Communicator;

    public override void Configure(RemoteDevice device, byte[] firmwareData)
    {
        upgradeState = UpgradeState.IDLE;
        // Must be in place before the reconnect in OnRebootCompleted, since the write only starts
        // from this handler; Terminate removes it.
        Communicator.ConnectionChanged += DeviceCommunicatorOnConnectionChanged;
        
        base.Configure(device, firmwareData);
    }
    
    private async void DeviceCommunicatorOnConnectionChanged(object sender, ConnectionChangedEventArgs e)
    {
        // Ignores connection events from other phases, so only the reconnect after the reboot
        // starts the write.
        if (e.NewState == ConnectionState.CONNECTED && upgradeState == UpgradeState.WAIT_CONNECT_FOR_WRITE)
        {
            await NegotiateMtu();
            StartEraseAndWrite();
        }
    }

    protected override void PerformUpgrade()
    {
        try
        {
            upgradeState = UpgradeState.REBOOTING;

            var restartProcessor = new RebootForOtaUpdateCommandProcessor();
            restartProcessor.CommandCompleted += OnRebootCompleted;
            restartProcessor.Start();
            Logging.LogDebug("Process started");
        }
        catch (Exception ex)
        {
            Logging.LogError("Error during Firmware update: " + ex.Message);
            Finish(ex);
        }
    }

    private async void OnRebootCompleted(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            Logging.LogError("Error during device reboot for upgrade: " + e.Error);
            Finish(e.Error);
        }
        else
        {
            Logging.LogDebug("Device rebooted, proceed with erase and write");
            // The continuation sets WAIT_CONNECT_FOR_WRITE before connecting, so the CONNECTED
            // event finds the matching state; a failed connect ends the upgrade through Finish.
            Task.Delay(TimeSpan.FromSeconds(3)).ContinueWith(async o =>
            {
                upgradeState = UpgradeState.WAIT_CONNECT_FOR_WRITE;
                try
                {
                    await Communicator.ConnectToDevice(Device);
                }
                catch (Exception ex)
                {
                    Finish(ex);
                }
            });            
        }
    }
    
    private async Task NegotiateMtu()
    {
        try
        {
            var mtu = await Communicator.RequestMtuAsync(247);
            // Requests 247; a granted 247 gives 244 payload bytes, and anything below 23 is raised
            // to the 20-byte floor, which is also used when the request throws.
            MTU_PAYLOAD = Math.Max(20, mtu - 3); // 3 bytes ATT header
        }
        catch
        {
            MTU_PAYLOAD = 20;
        }
        Logging.LogDebug("MTU Payload set to {0}", MTU_PAYLOAD);
    }

    // ---------- Terminate ----------

    protected override async void Terminate()
    {
        try
        {
            Communicator.ConnectionChanged -= DeviceCommunicatorOnConnectionChanged;
            await Communicator.DisconnectFromDevice();
        }
        catch (Exception)
        {
            
        }
        // Runs even when disconnecting throws, so the updater always returns to idle.
        upgradeState = UpgradeState.IDLE;
        IsUpgrading = false;
    }
}
