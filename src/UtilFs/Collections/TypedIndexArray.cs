namespace UtilFs.Collections;

/// <summary>
/// An array indexed by an id of the schedule (activity, calendar, relationship). The raw array is
/// exposed so the hot loops index it without bounds-checked wrappers.
/// </summary>
public sealed class TypedIndexArray<T>
{
    public readonly T[] rawArrayUnsafe;

    public TypedIndexArray(T[] rawArrayUnsafe)
    {
        this.rawArrayUnsafe = rawArrayUnsafe;
    }

    public static readonly TypedIndexArray<T> Empty = new(System.Array.Empty<T>());
}
