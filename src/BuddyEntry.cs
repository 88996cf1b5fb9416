using System.Linq;
using System.Xml.Linq;

namespace FenvoDor
{
    /// <summary>
    /// Convenience class for easier marshalling of KVP -> XML -> EWS
    /// </summary>
    class BuddyEntry
    {
        public BuddyEntry(XElement user)
        {
            Email = user.Descendants("UserEmailAddress").First().Value;
            UserType = user.Descendants("UserType").First().Value;
            STID = user.Descendants("UserSTUserID").First().Value;
        }
        public BuddyEntry(string email)
        {
            Email = email;
        }

        public string UserType { get; set; }
        public string Email { get; set; }
        public string STID { get; set; }
    }
}
