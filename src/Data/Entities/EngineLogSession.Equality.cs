/*
 * Makes sessions equal exactly when their Id values match, with hashing on Id alone to stay
 * consistent with equality.
 */
using LiteDB;

namespace TalmeLia.Data.Entities;

public partial class EngineLogSession : IEquatable<EngineLogSession>
{
    public override bool Equals(object? obj)
    {
        // A non-session object becomes null here, so it compares unequal.
        return Equals(obj as EngineLogSession);
    }

    public bool Equals(EngineLogSession? other)
    {
        return other is not null && Id == other.Id;
    }

    public override int GetHashCode() => HashCode.Combine(Id);
}
