using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace FenvoDor
{
    class Group
    {
        /// <summary>
        /// Convenience class for easier marshalling of KVP -> XML -> EWS
        /// </summary>
        public Group(XElement group)
        {
            GroupName = group.Descendants("GroupName").First().Value;
            GroupUsers = group.Descendants("User").Select(user => new BuddyEntry(user)).ToList();
        }
        public Group(string groupName, BuddyEntry entry)
        {
            GroupName = groupName;
            GroupUsers = new List<BuddyEntry>{entry};
        }

        public string GroupName { get; set; }
        public List<BuddyEntry> GroupUsers { get; set; }
    }
}
