/*
 * Two serializable holders of cached schedule calculation results, one also keeping the inputs and
 * WBS outputs. Neither frees anything itself: Dispose passes the object to its stored onDispose
 * callback, which decides what releasing it means.
 */
using System;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;
using Types;


#nullable enable

namespace Da
{
    public static partial class DelayCalculation
    {
        [Serializable]
        public partial class CachedScheduleInputsAndOutputs : IDisposable
        {
            internal WbsOutputs wbsOutputs;
            internal ScheduleCalculationOutputs outputs;
            internal FSharpFunc<CachedScheduleInputsAndOutputs, Unit> onDispose;
            internal ScheduleInputs<UnifiedCalendarVersion> inputs;

            /// <summary>
            /// The instance hands itself to the callback, so one callback can recognise which
            /// cached entry is being released.
            /// </summary>
            public void Dispose() => onDispose.Invoke(this);
        }


        [Serializable]
        public partial class CachedScheduleOutputs : IDisposable
        {
            internal ScheduleCalculationOutputs outputs;
            internal FSharpFunc<CachedScheduleOutputs, Unit> onDispose;

            public void Dispose() => onDispose.Invoke(this);
        }
    }
}
