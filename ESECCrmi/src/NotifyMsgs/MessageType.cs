/*
 * Defines a serializable severity for notification messages, numbered from Error as 0.
 */
using System;

namespace ESECCrmi.NotifyMsgs
{
    /// <summary>
    /// MessageType enumeration
    /// </summary>
    [Serializable]
    public enum MessageType
    {
        Error,
        Warning,
        Information,
    }
}
