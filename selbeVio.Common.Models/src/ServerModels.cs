using System.Collections.Generic;

namespace selbeVio.Common.Models
{
    /// <summary>
    /// The server's single sign-on settings, sent with the client licence.
    /// </summary>
    public class SSOModel
    {
        public bool enabled { get; set; }
        public bool mixedAuthentication { get; set; }
        public string provider { get; set; }
        public string authority { get; set; }
        public string clientId { get; set; }
        public string redirectUri { get; set; }
    }

    /// <summary>
    /// The body of a 400 answer: a message, and the messages of each invalid field.
    /// </summary>
    public class BadRequestResponse
    {
        public string Message { get; set; }
        public Dictionary<string, string[]> ModelState { get; set; }
    }
}
