/*
 * Timing map stored in LiteDB, adding a document id, a name and a creation time to the base map.
 * It exports to SharedTimingMap with the name, points, RPM limit and point count. Two instances
 * compare equal when their Ids match.
 */
using System;
using TalmeLia.Models.Maps;
using TalmeLia.Models;
using LiteDB;

namespace TalmeLia.Data.Entities;

public class LocalTimingMap : TimingMap, ShareableObject<SharedTimingMap>
{
    #region Properties

    [BsonId]
    public override long Id { get; set; }
    
    public string Name { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }
    
    #endregion

    #region Methods

    public LocalTimingMap() : base(0, 0)
    {
    }
    
    /// <summary>
    ///     Returns readable map name, if defined, else default object string.
    /// </summary>
    public override string ToString()
    {
        // Name starts as an empty string, so this fallback applies only when null is assigned; an
        // empty name returns an empty string.
        if (Name == null)
        {
            return base.ToString()!;
        }
        
        return Name;
    }
    
    public SharedTimingMap GetShareableInstance()
    {
        return new SharedTimingMap
        {
            Name = Name,
            RPM = RPM,
            TimingAngle = TimingAngle,
            RpmLimit = RpmLimit,
            PointsCount = PointsCount
        };
    }

    /// <summary>
    /// Only Name, RPM and TimingAngle are read back; Id, CreatedAt and RpmLimit keep their local
    /// values.
    /// </summary>
    public void SetFromSharedInstance(SharedTimingMap instance)
    {
        Name = instance.Name;
        RPM = instance.RPM;
        TimingAngle = instance.TimingAngle;
    }
    
    public override bool Equals(object? obj)
    {
        if (obj is not LocalTimingMap second)
        {
            return base.Equals(obj);
        }

        return Id == second.Id;
    }
    
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    #endregion
}
