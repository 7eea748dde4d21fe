/*
 * Holds the data for one user account, including its group and role names.
 */
using System;

namespace selbeVio.Common.ClientTools
{
    public class UserModel
    {
        public int id { get; set; }
        public String userName { get; set; }
        public String firstName { get; set; }
        public String lastName { get; set; }
        public String email { get; set; }
        /// <summary>
        /// Has no storage of its own and returns description.
        /// </summary>
        public String displayName => description;
        public String description { get; set; }
        public String location { get; set; }
        public bool isActiveDirectory { get; set; }
        public bool isActive { get; set; }
        public bool hasApiKey { get; set; }
        public String[] groups { get; set; }
        public String[] roles { get; set; }
    }

}
