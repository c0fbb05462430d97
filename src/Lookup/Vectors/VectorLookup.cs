/*
 * Builds lane-index tables once in the static constructor, sized to the hardware's Vector<int>
 * width: 0,1,2,… and 0,-1,-2,…. Each is kept both as an int array and as a Vector<int>. Tally is a
 * static counter shared by all callers.
 */
using System.Diagnostics;
using System.Numerics;
using Microsoft.FSharp.Collections;

namespace Lookup.Vectors
{
    internal static class VectorLookup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector<int> AscendingIndexVector;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly int[] AscendingIndices;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector<int> NegatedIndexVector;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly int[] NegatedIndices;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int Tally;

        static VectorLookup()
        {
            // Sized to Vector<int>.Count so the vector constructor below reads every element, one
            // per lane.
            AscendingIndices = ArrayModule.ZeroCreate<int>(Vector<int>.Count);
            int ascendingIndex = 0;
            while (ascendingIndex < AscendingIndices.Length)
            {
                AscendingIndices[ascendingIndex] = ascendingIndex;
                ascendingIndex = ascendingIndex + 1;
            }

            // The constructor reads the first Vector<int>.Count elements of AscendingIndices and
            // throws if it is shorter. With 8 lanes the vector is 0..7.
            AscendingIndexVector = new Vector<int>(AscendingIndices);

            NegatedIndices = ArrayModule.ZeroCreate<int>(Vector<int>.Count);
            int negatedIndex = 0;
            while (negatedIndex < NegatedIndices.Length)
            {
                // Lane i holds -i, so with 8 lanes the table is 0,-1,…,-7.
                NegatedIndices[negatedIndex] = -negatedIndex;
                negatedIndex = negatedIndex + 1;
            }

            // The loop above fills the array first, so every lane gets its negated index.
            NegatedIndexVector = new Vector<int>(NegatedIndices);
        }
    }
}
