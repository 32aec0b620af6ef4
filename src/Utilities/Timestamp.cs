using System;
using System.Globalization;

namespace TerraScape.Utilities
{
    /// <summary>
    /// A point in time that survives saving: the engine's serializer skips DateTime, so the time is
    /// also kept as text.
    /// </summary>
    [Serializable]
    public class Timestamp
    {
        /// <summary>
        /// The date part of every timestamp, also used to parse dates typed in the inspector.
        /// </summary>
        public static string dateParseFormat = "yyyy-MM-dd";
        private const string timeFormat = " HH:mm:ss";

        [NonSerialized]
        public DateTime dateTime;
        public string dateTimeString;

        public Timestamp()
        {
        }

        public Timestamp(DateTime dateTime)
        {
            this.dateTime = dateTime;
            this.dateTimeString = dateTime.ToString(dateParseFormat + timeFormat, CultureInfo.InvariantCulture);
        }
    }
}
