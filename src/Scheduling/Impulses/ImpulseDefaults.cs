/*
 * Keeps static impulse state shared across the program: a default ImpulseData, a set of ids and a
 * counter.
 */
using System.Collections.Generic;
using Primavera.Scheduling;
using UtilFs.Collections;

namespace Scheduling.Impulses;

internal static class ImpulseDefaults {
    /// <summary>
    /// Its three int arguments are int.MaxValue, and every collection argument is empty.
    /// </summary>
    internal static readonly ImpulseData DefaultImpulse
        = new(int.MaxValue, int.MaxValue, int.MaxValue, new Dictionary<int, int>(),
            TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty,
            new HashSet<int>(), TypedIndexArray<bool>.Empty);
    internal static readonly HashSet<int> ImpulseIds = new();
    internal static int ImpulseCounter;
}
