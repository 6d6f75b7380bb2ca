/*
 * Base for shareable spark objects: it records the content type and format version given by the
 * caller, and stamps the producing platform and program version at construction.
 */
using System.Reflection;

namespace TalmeLia.Models;

public class SharedSparkObject
{
    public enum SparkObjectType
    {
        GENERIC,
        ENGINE_MAP_TIMING,
        ENGINE_MAP_INJECTOR,
        ENGINE_MAP_POWERJET,
        ENGINE_MAP_POWERVALVE,
    }

    public enum SparkObjectSourcePlatform
    {
        SW_DESKTOP,
    }

    public SparkObjectType Type { get; protected set; }
    public uint Version { get; protected set; }
    public SparkObjectSourcePlatform SourcePlatform { get; protected set; }
    public uint SourceVersion { get; protected set; }

    public SharedSparkObject(SparkObjectType type, uint version)
    {
        Type = type;
        Version = version;
        SourcePlatform = SparkObjectSourcePlatform.SW_DESKTOP;
        // GetExecutingAssembly names the assembly holding this class, so subclasses in other
        // assemblies still stamp this assembly's version.
        SourceVersion = Utils.VersionToUInt32(Assembly.GetExecutingAssembly().GetName().Version!);
    }
}
