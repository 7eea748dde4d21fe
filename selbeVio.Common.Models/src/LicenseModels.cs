namespace selbeVio.Common.ClientTools.Models
{
    public enum ClientInstallationType
    {
        ManualInstall,
        AutoUpgrade
    }

    public class SelbevioVersion
    {
        public int _Major { get; set; }
        public int _Minor { get; set; }
        public int _Build { get; set; }
        public int _Revision { get; set; }
    }

    /// <summary>
    /// What the client sends to /api/client/license-client.
    /// </summary>
    public class RequestLicenseModel
    {
        public string computerName { get; set; }
        public SelbevioVersion version { get; set; }
        public int applicationId { get; set; }
        public string macAddress { get; set; }
        public ClientInstallationType clientType { get; set; }
    }

    /// <summary>
    /// The licence answer: clientId 0 means no licence was granted.
    /// </summary>
    public class ClientLicenseModel
    {
        public int clientId { get; set; }
        public bool diagnosticsRequest { get; set; }
        public selbeVio.Common.Models.SSOModel ssoSettings { get; set; }
    }

    /// <summary>
    /// The zipped logs sent to /api/client/store-diagnostics.
    /// </summary>
    public class DiagnosticsModel
    {
        public int applicationId { get; set; }
        public int clientId { get; set; }
        public byte[] fileData { get; set; }
    }
}
