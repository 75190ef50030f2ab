/*
 * Defines the four severities a log message can carry.
 */
using System;

namespace LogUtility
{
    public enum Level
    {
        Debug,
        Warn,
        Info,
        Exception
    }
}
