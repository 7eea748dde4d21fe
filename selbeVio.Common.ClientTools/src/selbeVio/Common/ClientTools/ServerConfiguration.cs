/*
 * Holds a server URL and trims one trailing slash on assignment.
 */
using System;

namespace selbeVio.Common.ClientTools
{
    public class ServerConfiguration
    {
        string _serverUrl;
        public string ServerUrl
        {
            get { return _serverUrl; }
            set
            {
                _serverUrl = value;

                if (_serverUrl.EndsWith("/"))
                {
                    _serverUrl = _serverUrl.Substring(0, _serverUrl.Length - 1);
                }
            }
        }
    }
}
