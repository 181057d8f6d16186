/*
 * A plain record of one message with its server, source, date, info type and text. The constructor
 * does not take TaskType, which stays null until assigned.
 */
using System;

namespace DbControl.Model
{
    public class MessageLog
    {
        public MessageLog() { }

        public MessageLog(string server, string source, DateTime date, string infoType, string message)
        {
            this.Server = server;
            this.Source = source;
            this.Date = date;
            this.InfoType = infoType;
            this.Message = message;
        }

        //Server, Source, Date, InfoType, Message
        public string Server { get; set; }
        public string TaskType { get; set; }
        public string Source { get; set; }
        public DateTime Date { get; set; }
        public string InfoType { get; set; }
        public string Message { get; set; }
    }
}
