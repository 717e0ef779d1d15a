/*
 * Event data for one log entry, holding the local and UTC times stamped at creation, a
 * LogEntryType and the text. GetLogEntryItem turns an instance into a single display line.
 */
using System;

namespace Capture96Classes
{
	public class LogEntryEventArgs : EventArgs
	{
		private string _entry;
        private DateTime _timeStamp_local;
        private DateTime _timeStamp_utc;
        private LogEntryType _type;

        public DateTime TimeStamp_local
        {
            get
            {
                return _timeStamp_local;
            }

            set
            {
                _timeStamp_local = value;
            }
        }
        public DateTime TimeStamp_utc
        {
            get
            {
                return _timeStamp_utc;
            }

            set
            {
                _timeStamp_utc = value;
            }
        }
        public LogEntryType Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }
        public string Entry
        {
            get
            {
                return _entry;
            }
            // Removes carriage returns, so "a\r\nb" is stored as "a\nb"; value must not be null
            // because Replace is called on it.
            set
            {
                _entry = value.Replace("\r", "");
            }
        }
        public LogEntryEventArgs()
		{
            this.TimeStamp_local = DateTime.Now;
            this.TimeStamp_utc = DateTime.UtcNow;
            this.Type = LogEntryType.None;
            this.Entry = "";
        }

        public LogEntryEventArgs(LogEntryType type, string entry)
        {
            this.TimeStamp_local = DateTime.Now;
            this.TimeStamp_utc = DateTime.UtcNow;
            this.Type = type;
            this.Entry = entry;
        }

        /// <summary>
        /// Builds "[local time][type]:entry", with the timestamp in the current culture's default
        /// DateTime format, and returns the string typed as object.
        /// </summary>
        public static object GetLogEntryItem(LogEntryEventArgs e)
        {
            string entryString = "[" + e.TimeStamp_local + "][" + (e.Type).ToString() + "]:" + e.Entry;

            return entryString;
        }
    }
}
