/*
 * Loads one mission from a text file: the constructor reads each non-blank line as a key and a
 * value split at the first colon, and fills the name, start time, location, and suspect and
 * hostage positions. Each suspect or hostage line adds a position to its list, while a repeated
 * name, time or location line replaces the earlier value. An unknown key throws FormatException,
 * as does a position that is not three comma-separated numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GTA;

namespace NooseMod
{
    class Mission
    {
        public string Name;
        public TimeSpan MissionTime;
        public Vector3 Location;
        public List<Vector3> SuspectLocations = new List<Vector3>();
        public List<Vector3> HostageLocations = new List<Vector3>();

        public Mission(string file)
        {
            // Mission file: one "key: value" a line
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim() == "")
                    continue;

                // Splitting into at most two parts keeps any later colons in the value, so "time:
                // 01:30:00" gives the key "time" and the value "01:30:00".
                string[] pair = line.Split(new[] { ':' }, 2);
                string value = pair[1].Trim();

                switch (pair[0].Trim())
                {
                    case "name":
                        Name = value;
                        break;
                    case "time":
                        MissionTime = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "location":
                        Location = ParseVector(value);
                        break;
                    case "suspect":
                        SuspectLocations.Add(ParseVector(value));
                        break;
                    case "hostage":
                        HostageLocations.Add(ParseVector(value));
                        break;
                    default:
                        throw new FormatException("Unknown line in " + file + ": " + line);
                }
            }
        }

        static Vector3 ParseVector(string text)
        {
            string[] xyz = text.Split(',');
            if (xyz.Length != 3)
                throw new FormatException("Not a position: " + text);
            // float.Parse allows spaces around each part and uses the invariant culture, so "1.5,
            // 2, -3" gives (1.5, 2, -3) whatever the system's decimal separator.
            return new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
