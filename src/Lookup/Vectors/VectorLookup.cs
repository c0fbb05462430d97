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
        internal static readonly int[] ScratchBuffer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector<int> NegatedIndexVector;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly int[] ZeroedBuffer;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int Tally;

        static VectorLookup()
        {
            // Length is Vector<int>.Count, which depends on the machine's SIMD width, so the
            // buffer holds exactly one int per vector lane.
            Lookup.Vectors.VectorLookup.ScratchBuffer = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<int>(System.Numerics.Vector<int>.Count);
            int ascendingIndex = 0;
            // This writes into the shared js table in place.
            while (ascendingIndex < Primavera.Scheduling.Calendars.js.Length)
            {
                Primavera.Scheduling.Calendars.js[ascendingIndex] = ascendingIndex;
                ascendingIndex = ascendingIndex + 1;
            }

            // The constructor reads the first Vector<int>.Count elements of js and throws if js is
            // shorter. With 8 lanes the vector is 0..7.
            Lookup.Vectors.VectorLookup.AscendingIndexVector = new Vector<int>(Primavera.Scheduling.Calendars.js);

            Lookup.Vectors.VectorLookup.ZeroedBuffer = Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<int>(System.Numerics.Vector<int>.Count);
            int negatedIndex = 0;
            while (negatedIndex < Primavera.Scheduling.Calendars.jt.Length)
            {
                // Lane 0 stays 0, so with 8 lanes the vector is 0, -1, ..., -7.
                Primavera.Scheduling.Calendars.jt[negatedIndex] = -negatedIndex;
                negatedIndex = negatedIndex + 1;
            }

            Lookup.Vectors.VectorLookup.NegatedIndexVector = new Vector<int>(Primavera.Scheduling.Calendars.jt);
        }
    }
}
