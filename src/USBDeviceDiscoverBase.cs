/*
 * Abstract base for USB device discovery: subclasses supply Discover and Terminate, and Start
 * calls Discover unless IsDiscovering is already true. Stop only clears the flag and does not call
 * Terminate.
 */
using System;
using System.Collections.Generic;
using ConnectedDevice.NET.Models;

namespace TalmeLia;

public abstract class USBDeviceDiscoverBase
{
    public class USBDeviceDiscoveredArgs
    {
        public List<RemoteDevice>? Devices;
        public System.Exception? Error;

        /// <summary>
        /// Devices starts as an empty list and Error as null.
        /// </summary>
        public USBDeviceDiscoveredArgs()
        {
            Devices = new List<RemoteDevice>();
        }
    }
    
    public USBDeviceDiscoverBase()
    {
        IsDiscovering = false;
    }
    
    protected abstract void Discover();
    protected abstract void Terminate();

    public virtual event EventHandler<USBDeviceDiscoveredArgs> DiscoverFinished;

    public bool IsDiscovering { get; protected set; }
    public bool ProgrammingMode { get; set; } = false;

    public void Start()
    {
        if (IsDiscovering)
        {
            throw new InvalidOperationException("Discover already started");
        }

        Discover();
    }

    public void Stop()
    {
        IsDiscovering = false;
    }
}
