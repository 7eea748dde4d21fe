/*
 * Holds the user ID and password that the login dialog fills in and returns.
 */
using System;
using selbeVio.Common.Models;

namespace selbeVio.Common.ClientTools
{
    public class LoginCredentialsModel
    {
        public String userId { get; set; }
        public String password { get; set; }
    }
}
