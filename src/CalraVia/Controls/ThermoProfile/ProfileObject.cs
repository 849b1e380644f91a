using System;

namespace CalraVia.Controls.ThermoProfile
{
    /// <summary>
    /// One segment of a day profile: the level temp holds until hour:minute.
    /// </summary>
    public class ProfileObject : IComparable
    {
        public int hour { get; set; }
        public int minute { get; set; }
        public int temp { get; set; }

        public int CompareTo(object obj)
        {
            ProfileObject other = (ProfileObject)obj;
            return (hour * 60 + minute).CompareTo(other.hour * 60 + other.minute);
        }

        public string GetUntilTimeString()
        {
            return string.Format("{0:00}:{1:00}", hour, minute);
        }
    }
}
