/*
 * Holds one thermal program: its description, zone attributes keyed by zone id, and per-zone
 * arrays of daily profiles. It also builds a colon-joined identity key whose comparison ignores
 * the version prefix.
 */
using System.Collections.Generic;
using CalraVia.TelveRix;

namespace CalraVia.Controls.ThermoProfile
{
    public class ProfileInfo
    {
        private const string profileKeyFormat = "{0}" + ":" // version code
                                              + "{1}" + ":" // program leaf
                                              + "{2}" + ":" // program type
                                              + "{3}";      // program number
        public string programDesc { get; set; } //description program
        public Dictionary<string, ZoneAttributes> zoneDictionary { get; set; } // dictionary with key the zone id and value ZoneAttributes
        public string parentLeaf { get; set;}
        public string programLeaf { get; set;}
        public int programType { get; set; }
        public int programNumber { get; set; }
        public Dictionary<string, ProfileObject[][]> profiles { get; set;}

        public void setNewDayProfile(string zoneID, int day, ProfileObject[] newDayProfile)
        {
			// The zone id must already be in profiles or the lookup throws; the day slot is
			// replaced inside the stored array, so day must lie within its bounds.
			ProfileObject[][] profileObject = profiles[zoneID];
			profileObject[day] = newDayProfile;
        }

        public string getProfileKey()
        {
            // The version is always 0, so leaf A, type 2 and number 5 give 0:A:2:5.
            return string.Format(profileKeyFormat,
                                 0,
                                 programLeaf,
                                 programType,
                                 programNumber);
        }
        public bool isProfileKeyEqualsTo(string key)
        {
            // Dropping two characters skips a one-digit version and its colon, so 1:A:2:5 matches
            // 0:A:2:5; a key shorter than two characters makes Substring throw.
            string thisKey = getProfileKey().Substring(2);
            if (key.Substring(2).Equals(thisKey))
                return true;

            return false;
        }

    }
}
