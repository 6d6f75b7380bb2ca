namespace TalmeLia.Models.Maps
{
    /// <summary>
    /// Kinds of engine map. The device sends the number, so the values must stay as they are.
    /// </summary>
    public enum MapType
    {
        MAP_TIMING = 0,
        MAP_INJECTOR = 1,
        MAP_POWERJET = 2,
        MAP_POWERVALVE = 3
    }

    /// <summary>
    /// A map held on the unit under a numeric Id.
    /// </summary>
    public interface IDeviceMap
    {
        uint Id { get; }
        bool RequestRefresh { get; set; }
    }

    /// <summary>
    /// Converts a map to and from its exportable form.
    /// </summary>
    public interface ShareableObject<T>
    {
        T GetShareableInstance();
        void SetFromSharedInstance(T instance);
    }

    /// <summary>
    /// Base of every engine map: its kind, an Id and a set of points.
    /// </summary>
    public abstract class BaseEngineMap
    {
        public MapType Type { get; }
        public virtual long Id { get; set; }
        public abstract uint PointsCount { get; }

        protected BaseEngineMap(MapType t)
        {
            Type = t;
        }

        public abstract void SetEmpty();
        public abstract void SetPoint(uint pointId, object[] data);
    }
}
