/*
 * Keeps the app's data in one local LiteDB file: remembered devices, recorded engine log sessions
 * with their sample rows, and saved timing and power-valve maps. Initialize must run before any
 * other method, because every method works through the database handle it opens. Log rows point to
 * their session through SessionId, so a session is inserted first to get an Id, its rows are
 * stamped with that Id, and deleting a session also removes its rows. Right after
 * SetLastKnownDevice exactly one known device is valid, and GetLastKnownDevice returns that entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalmeLia.Data.Entities;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;
using LiteDB;
using TalmeLia.ViewModels;
using SparkLibrary.NET;

namespace TalmeLia.Data;

public class BaseSparkDb
{
    #region Fields
    
    /// <summary>
    /// Null until Initialize runs. Every query below dereferences it, and only GetKnownDevice and
    /// GetLastKnownDevice turn the resulting exception into a null result.
    /// </summary>
    private LiteDatabase db;
    
    #endregion
    
    #region Constructors
    
    public BaseSparkDb()
    {
    }
    
    #endregion
    
    #region Methods
    
    /// <summary>
    /// Opens or creates the database file at the platform storage path. A file whose UserVersion is
    /// not 3, including a brand-new file whose version starts at 0, is closed, deleted and created
    /// again, so a version mismatch drops all stored devices, logs and maps.
    /// </summary>
    public void Initialize()
    {
        try
        {
            var localDbPath = App.PLATFORM_SPECIFICS.GetLocalStoragePath();
            db = new LiteDatabase(localDbPath); // DB file created here

            // Recreate the database when its version does not match
            if (db.UserVersion != 3)
            {
                // The handle is released first so the file can be deleted and reopened.
                db.Dispose();

                File.Delete(localDbPath);
                db = new LiteDatabase(localDbPath);
            }

            // Stamped on both paths so the next launch sees version 3 and keeps the data.
            db.UserVersion = 3;
        }
        catch (IOException)
        {
            throw;
        }

    }

    #region Known devices

    /// <summary>
    /// Looks up by serial, which is the document id of KnownDevice. A null result means either that
    /// no such device is stored or that the query failed, including a call made before Initialize.
    /// </summary>
    public KnownDevice? GetKnownDevice(string serial)
    {
        try
        {
            return db.GetCollection<KnownDevice>()
                .FindOne(kd => kd.Serial == serial);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the valid entry with the latest LastConnectedAt. If several entries are valid, the
    /// most recently connected one wins. It returns null when none is valid or when the query
    /// fails.
    /// </summary>
    public KnownDevice? GetLastKnownDevice()
    {
        try
        {
            return db.GetCollection<KnownDevice>()
                .Query()
                .Where(kd => kd.IsValid)
                .OrderByDescending(kd => kd.LastConnectedAt)
                .FirstOrDefault();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Clears IsValid on every stored entry, not only the latest one, so GetLastKnownDevice returns
    /// null until SetLastKnownDevice runs again. The entries themselves stay in the store.
    /// </summary>
    public void InvalidateLastKnownDevice()
    {
        Logging.LogDebug("[DATA] Invalidating last known device...");
        
        var collection = db.GetCollection<KnownDevice>();
        var collectionItems = collection.FindAll().ToList();

        foreach (var item in collectionItems)
        {
            item.IsValid = false;
        }
        
        // Writes all changed entries back in one bulk update.
        collection.Update(collectionItems);
    }
    
    /// <summary>
    /// Makes the given device the single valid entry. Example: with A valid and B stored, setting B
    /// first marks both A and B invalid. It then finds B by serial and marks it valid again with
    /// the new address and a fresh LastConnectedAt.
    /// </summary>
    public void SetLastKnownDevice(SparkDevice device, Defines.InterfaceType interfaceType)
    {
        Logging.LogDebug($"[DATA] Setting {device.Serial} as last known device...");
        
        var collection = db.GetCollection<KnownDevice>();
        var existingItems = collection.FindAll().ToList();

        foreach (var item in existingItems)
        {
            item.IsValid = false; // First, consider all previous entries invalid (seen appear in the list, but not connect automatically)...
        }
        collection.Update(existingItems);
        
        var thisDeviceEntry = collection.FindOne(kd => kd.Serial == device.Serial);

        if (thisDeviceEntry is null)
        {
            // FromSparkDevice already marks the entry valid; the interface type is stored as its
            // int value.
            var deviceEntry = KnownDevice.FromSparkDevice(device, (int)interfaceType);
            deviceEntry.CreatedAt = DateTime.Now;
            deviceEntry.LastConnectedAt = DateTime.Now;
            deviceEntry.IsValid = true;
            collection.Insert(deviceEntry);
        }
        else
        {
            // An existing entry only gets its address, connection time and flag refreshed. Its
            // stored name, interface type and CreatedAt stay as they were.
            thisDeviceEntry.Address = device.Address;
            thisDeviceEntry.LastConnectedAt = DateTime.Now;
            thisDeviceEntry.IsValid = true;
            collection.Update(thisDeviceEntry);
        }
    }

    /// <summary>
    /// Replaces the stored document with the same Serial. LiteDB's Update does not insert, so an
    /// unknown serial leaves the collection unchanged.
    /// </summary>
    public void UpdateKnownDevice(KnownDevice device)
    {
        var col = db.GetCollection<KnownDevice>();
        col.Update(device);
    }
    
    #endregion

    #region Logging

    /// <summary>
    /// Sessions come newest first. When a device is given, only sessions recorded under its serial
    /// are returned.
    /// </summary>
    public List<EngineLogSession> GetAllLogSessions(SparkDevice? device = null)
    {
        var sessions = db.GetCollection<EngineLogSession>().Query();
        if (device is not null)
        {
            sessions = sessions.Where(s => s.DeviceSerial == device.Serial);
        }

        return sessions.OrderByDescending(s => s.CreatedAt).ToList();
    }

    /// <summary>
    /// Rows are matched by SessionId and removed before the session document itself.
    /// </summary>
    public void DeleteLogSession(EngineLogSession session)
    {
        var sessionCollection = db.GetCollection<EngineLogSession>();
        db.GetCollection<EngineLogItem>().DeleteMany(i => i.SessionId == session.Id);
        sessionCollection.DeleteMany(s => s.Id == session.Id);
    }
    
    /// <summary>
    ///     Adds a new engine log session with no actual data.
    /// </summary>
    /// <param name="createdAt">Session creation time.</param>
    /// <param name="device">Recording device.</param>
    /// <param name="name">Session name.</param>
    /// <returns></returns>
    public EngineLogSession AddEmptyLogSession(DateTime createdAt, SparkDevice device, string? name = null)
    {
        var collection = db.GetCollection<EngineLogSession>();
        var session = new EngineLogSession
        {
            Name = name,
            DeviceSerial = device.Serial,
            DeviceModelType = device.ModelType.ToString(),
            DeviceFirmwareVersion = device.FirmwareVersion,
            DeviceHardwareRevision = device.HardwareRevision,
            CreatedAt = createdAt
        };
        // PowerValveType stays null when the device has no enabled power valve.
        if (device.State.PowerValve.Enabled)
        {
            session.PowerValveType = device.State.PowerValve.Type.ToString();
        }
        
        // Insert assigns the session its Id, which AddLogSessionItems later copies into each row's
        // SessionId.
        collection.Insert(session);
        
        return session;
    }

    /// <summary>
    /// Inserts the caller's session as given; an Id left at 0 is filled in by the insert.
    /// </summary>
    public EngineLogSession AddEmptyLogSession(EngineLogSession session)
    {
        var collection = db.GetCollection<EngineLogSession>();
        collection.Insert(session);
        
        return session;
    }

    /// <summary>
    /// Wraps each value in a one-element array and forwards to the array overload, so a single row
    /// is written exactly like a batch of one.
    /// </summary>
    public void AddLogSessionItem(EngineLogSession session, int id, long timeOffset, int rpm, decimal advance, int? mapId, float boardVin,
        uint sensorTps, uint dcMotorPosition, uint sensorThermocouple, uint gearVolt, int sensorEngineTemperature, float sensorAirPressure, float sensorLambda, uint knocksCount)
    {
        AddLogSessionItems(session, [
            id
        ], [
            timeOffset
        ], [
            rpm
        ], [
            advance
        ], [
            mapId
        ], [
            boardVin
        ], [
            sensorTps
        ], [
            dcMotorPosition
        ], [
            sensorThermocouple
        ], [
            gearVolt
        ], [
            sensorEngineTemperature
        ], [
            sensorAirPressure
        ], [
            sensorLambda
        ], [
            knocksCount
        ]);
    }

    /// <summary>
    /// Forwards the item as a one-element batch, which overwrites its SessionId with the session's
    /// Id.
    /// </summary>
    public void AddLogSessionItem(EngineLogSession session, EngineLogItem item)
    {
        AddLogSessionItems(session, [item]);
    }
    
    /// <summary>
    /// Builds one row per index of id, reading the same index from every other array, then inserts
    /// them all together. Each array must be at least as long as id: with 3 ids and only 2 rpm
    /// values, the third pass throws IndexOutOfRangeException before anything is inserted, and
    /// extra values in longer arrays are ignored. RevLimiterState, RevLimiterValue, InputErrors and
    /// OutputErrors are not set and keep their defaults.
    /// </summary>
    public void AddLogSessionItems(EngineLogSession session, int[] id, long[] timeOffset, int[] rpm, decimal[] timing, int?[] currentMapId,
        float?[] boardVin, uint?[] sensorTps, uint?[] dcMotorPosition, uint?[] sensorThermocouple, uint?[] gearVolt, int?[] sensorEngineTemperature, float?[] sensorAirPressure, float?[] sensorLambda, uint?[] knocksCount)
    {
        var collection = db.GetCollection<EngineLogItem>();
        var items = new List<EngineLogItem>();
        

        for (var i = 0; i < id.Length; i++)
        {
            var item = new EngineLogItem
            {
                SessionId = session.Id,
                RelativeId = id[i],
                RPM = rpm[i],
                TimingAngle = timing[i],
                TimeOffsetMillisec = timeOffset[i],
                CurrentMapId = currentMapId[i],
                BoardVin = boardVin[i],
                SensorTps = sensorTps[i],
                DcMotorPosition = dcMotorPosition[i],
                SensorThermocouple = sensorThermocouple[i],
                GearVolt = gearVolt[i],
                SensorEngineTemperature = sensorEngineTemperature[i],
                SensorAirPressure = sensorAirPressure[i],
                SensorLambda = sensorLambda[i],
                KnocksCount = knocksCount[i]
            };

            items.Add(item);
        }
        
        // Rows reach the database in one Insert call, and only after all of them are built.
        collection.Insert(items);
    }

    /// <summary>
    /// Stamps SessionId on the caller's own item objects, so they stay changed after the call, then
    /// inserts them in one call.
    /// </summary>
    public void AddLogSessionItems(EngineLogSession session, EngineLogItem[] items)
    {
        var collection = db.GetCollection<EngineLogItem>();

        foreach (var item in items)
        {
            item.SessionId = session.Id;
        }

        collection.Insert(items);
    }
    
    /// <summary>
    /// Returns null when no session has that Id.
    /// </summary>
    public EngineLogSession? GetLogSession(long id)
    {
        return db.GetCollection<EngineLogSession>()
            .Query()
            .Where(i => i.Id == id)
            .FirstOrDefault();
    }

    /// <summary>
    /// A null session yields an empty list without querying. Rows are ordered by RelativeId, not by
    /// insertion order or time offset.
    /// </summary>
    public List<EngineLogItem> GetLogSessionItems(EngineLogSession session)
    {
        if (session is null)
        {
            return new List<EngineLogItem>();
        }
        
        return db.GetCollection<EngineLogItem>()
            .Query()
            .Where(i => i.SessionId == session.Id)
            .OrderBy(i => i.RelativeId)
            .ToList();
    }
    
    #endregion

    #region Maps

    /// <summary>
    /// Returns all stored timing maps, newest CreatedAt first; the sorting happens in memory after
    /// FindAll.
    /// </summary>
    public List<LocalTimingMap> GetStoredTimingMaps()
    {
        var collection = db.GetCollection<LocalTimingMap>();
        var maps = collection.FindAll();

        return maps.OrderByDescending(m => m.CreatedAt).ToList();
    }
    
    /// <summary>
    /// Returns null when no map has that Id.
    /// </summary>
    public LocalTimingMap? GetStoredTimingMap(long id)
    {
        var collection = db.GetCollection<LocalTimingMap>();
        var map = collection.FindOne(m => m.Id == id);
        
        return map;
    }

    /// <summary>
    /// ToArray gives the map its own copies of the input arrays, so later changes to the caller's
    /// arrays do not reach this object. Insert assigns the map's Id.
    /// </summary>
    public LocalTimingMap AddTimingMap(string name, uint[] rpms, decimal[] timings, DateTime createdAt)
    {
        var collection = db.GetCollection<LocalTimingMap>();
        var map = new LocalTimingMap
        {
            Name = name,
            RPM = rpms.ToArray(),
            TimingAngle = timings.ToArray(),
            CreatedAt = createdAt
        };
        
        collection.Insert(map);
        
        return map;
    }

    /// <summary>
    /// Only RPM and TimingAngle come from the source map; the name and creation time come from the
    /// arguments.
    /// </summary>
    public LocalTimingMap AddTimingMap(string name, TimingMap original, DateTime createdAt)
    {
        return AddTimingMap(name, original.RPM, original.TimingAngle, createdAt);
    }
    
    /// <summary>
    /// Replaces the name and both arrays with copies of the inputs. Returns null without writing
    /// when no map has that Id.
    /// </summary>
    public LocalTimingMap? UpdateTimingMap(long mapId, string name, decimal baseTiming, uint points, uint[] rpms, decimal[] timings)
    {
        var collection = db.GetCollection<LocalTimingMap>();
        var map = GetStoredTimingMap(mapId);

        if (map is null)
        {
            return null;
        }

        map.Name = name;
        map.RPM = rpms.ToArray();
        map.TimingAngle = timings.ToArray();
        
        collection.Update(map);
        
        return map;
    }
    
    /// <summary>
    /// Renames only; the point arrays stay as stored.
    /// </summary>
    public LocalTimingMap? UpdateTimingMap(long mapId, string name)
    {
        var collection = db.GetCollection<LocalTimingMap>();
        var map = GetStoredTimingMap(mapId);

        if (map is null)
        {
            return null;
        }

        map.Name = name;
        
        collection.Update(map);
        return map;
    }
    
    /// <summary>
    /// Writes the limiter and overwrites the points in place through SetPoint, which is 1-based
    /// while the arrays are 0-based. The loop is bounded by the stored PointsCount: for 4 points it
    /// calls SetPoint(1) to SetPoint(4) with rpms[0] to rpms[3] and timings[0] to timings[3]. The
    /// arrays therefore need at least that many entries, and any extras are ignored.
    /// </summary>
    public LocalTimingMap? UpdateTimingMap(long mapId, uint[] rpms, decimal[] timings, uint limiter)
    {
        var collection = db.GetCollection<LocalTimingMap>();
        var map = GetStoredTimingMap(mapId);

        if (map is null)
        {
            return null;
        }

        map.RpmLimit = limiter;

        for (uint i = 1; i <= map.PointsCount; i++)
        {
            map.SetPoint(i, new object[]
            {
                rpms[i - 1], timings[i - 1]
            });
        }
        
        collection.Update(map);
        return map;
    }

    /// <summary>
    /// Deleting a map that is not stored changes nothing.
    /// </summary>
    public void DeleteTimingMap(LocalTimingMap map)
    {
        var collection = db.GetCollection<LocalTimingMap>();
        collection.DeleteMany(m => m.Id == map.Id);
    }
    
    /// <summary>
    /// Returns all stored power-valve maps, newest CreatedAt first, sorted in memory.
    /// </summary>
    public List<LocalPowervalveMap> GetStoredPowervalveMaps()
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        var maps = collection.FindAll();

        return maps.OrderByDescending(m => m.CreatedAt).ToList();
    }
    
    /// <summary>
    /// Returns null when no map has that Id.
    /// </summary>
    public LocalPowervalveMap? GetStoredPowervalveMap(long id)
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        var map = collection.FindOne(m => m.Id == id);
        
        return map;
    }

    /// <summary>
    /// Copies the arrays and gets its Id as AddTimingMap does, with aperture percentages in place
    /// of timing angles.
    /// </summary>
    public LocalPowervalveMap AddPowervalveMap(string name, uint[] rpms, int[] apertures, DateTime createdAt)
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        var map = new LocalPowervalveMap
        {
            Name = name,
            RPM = rpms.ToArray(),
            AperturePercent = apertures.ToArray(),
            CreatedAt = createdAt
        };
        
        collection.Insert(map);
        
        return map;
    }

    /// <summary>
    /// Only RPM and AperturePercent come from the source map.
    /// </summary>
    public LocalPowervalveMap AddPowervalveMap(string name, PowervalveMap original, DateTime createdAt)
    {
        return AddPowervalveMap(name, original.RPM, original.AperturePercent, createdAt);
    }
    
    /// <summary>
    /// Replaces the name, RPM and aperture arrays with copies of the inputs. Returns null without
    /// writing when no map has that Id.
    /// </summary>
    public LocalPowervalveMap? UpdatePowervalveMap(long mapId, string name, uint points, uint[] rpms, int[] apertures)
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        var map = GetStoredPowervalveMap(mapId);
        
        if (map is null)
        {
            return null;
        }

        map.Name = name;
        map.RPM = rpms.ToArray();
        map.AperturePercent = apertures.ToArray();
        
        collection.Update(map);
        
        return map;
    }
    
    /// <summary>
    /// Renames only; RPM and aperture arrays stay as stored.
    /// </summary>
    public LocalPowervalveMap? UpdatePowervalveMap(long mapId, string name)
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        var map = GetStoredPowervalveMap(mapId);

        if (map is null)
        {
            return null;
        }

        map.Name = name;
        
        collection.Update(map);
        return map;
    }
    
    /// <summary>
    /// Uses the same in-place, 1-based SetPoint loop as the timing version, bounded by the stored
    /// PointsCount. There is no limiter to set here.
    /// </summary>
    public LocalPowervalveMap? UpdatePowervalveMap(long mapId, uint[] rpms, int[] apertures)
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        var map = GetStoredPowervalveMap(mapId);

        if (map is null)
        {
            return null;
        }

        for (uint i = 1; i <= map.PointsCount; i++)
        {
            map.SetPoint(i, new object[]
            {
                rpms[i - 1], apertures[i - 1]
            });
        }

        collection.Update(map);
        return map;
    }

    /// <summary>
    /// Deleting a map that is not stored changes nothing.
    /// </summary>
    public void DeletePowervalveMap(LocalPowervalveMap map)
    {
        var collection = db.GetCollection<LocalPowervalveMap>();
        collection.DeleteMany(m => m.Id == map.Id);
    }
    
    #endregion
    
    #endregion
}
