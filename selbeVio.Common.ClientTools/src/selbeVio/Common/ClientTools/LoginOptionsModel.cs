/*
 * Carries the caller's settings for the login dialog, plus the success-or-error result an SSO
 * attempt passes to SSOLoginComplete.
 */
using System;
using selbeVio.Common.Models;

namespace selbeVio.Common.ClientTools
{
    public class LoginOptionsModel
    {
        public bool adLogin { get; set; }
        public bool invalidCredentials { get; set; }
        public String loginErrorMessage { get; set; }
        public SSOModel ssoOptions { get; set; }
    }

    public class SSOLoginArgs : EventArgs
    {
        public bool IsError { get; set; }
        public String ErrorMessage { get; set; }
    }

}
