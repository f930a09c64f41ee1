/*
 * Holds one notification message as plain serializable fields. Both constructors stamp the current
 * local time as an OLE Automation date; the first leaves Parameters empty.
 */
using System;


namespace ESECCrmi.NotifyMsgs
{
    [Serializable()]
    public struct ErrorMessage
    {
        public string ModuleName;
        /// <summary>
        /// Whole days from the OLE Automation epoch plus the fraction of a day, so 6 p.m. adds
        /// 0.75.
        /// </summary>
        public double TimeStamp;
        public MessageType MessageType;
        public string MessageId;
        public string Parameters;

        public ErrorMessage(string moduleName, MessageType messageType, string messageId)
        {
            this.ModuleName = moduleName;
            this.TimeStamp = System.DateTime.Now.ToOADate();
            this.MessageType = messageType;
            this.MessageId = messageId;
            this.Parameters = "";
        }

        public ErrorMessage(string moduleName, MessageType messageType, string messageId, string parameters)
        {
            this.ModuleName = moduleName;
            this.TimeStamp = System.DateTime.Now.ToOADate();
            this.MessageType = messageType;
            this.MessageId = messageId;
            this.Parameters = parameters;
        }
    }
}
