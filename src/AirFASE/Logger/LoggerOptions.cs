/*
 * Bit flags for the logger. A level bit (warn 0x08, error 0x10, fatal 0x20) is combined by OR with
 * option bits from 0x40 up. EL_INFO shares zero with NONE, so it cannot be detected with a bitwise
 * AND.
 */
using System;

namespace AirFASE.Logger
{
    [Flags]
    internal enum LoggerOptions : int
    {
        NONE                    = 0x0000,

        // Event types
        EL_INFO                 = 0x0000,  
        /// <summary>
        /// The level bits and the option bits do not overlap, so one value can carry a level and
        /// any number of options.
        /// </summary>
        EL_WARN                 = 0x0008,       // 8 decimal
        EL_ERROR                = 0x0010,       // 16 decimal
        EL_FATAL                = 0x0020,       // 32 decimal

        // Message types
        NO_DATE_TIME            = 0x0040,
        NO_TRACELOG             = 0x0080,
        NO_TEXTLOG              = 0x0100,
        NO_EVENTLOG             = 0x0200,
        NO_PREFIX               = 0x2000,
        EL_STRIPNEWLINE         = 0x4000,
        EL_THREADID             = 0x8000,
    }
}
