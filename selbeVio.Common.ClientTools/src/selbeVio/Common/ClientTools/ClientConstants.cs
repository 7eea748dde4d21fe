/*
 * Constant names for the administrator roles and the application context strings of the eSign,
 * eReceipt and Scan clients.
 */
namespace selbeVio.Common.ClientTools
{
	public class ClientConstants
	{
		public const string AdministratorRoleName = "Administrator";
        public const string SystemAdministratorRoleName = "System Administrator";
        

        public const string eSignApplicationContext = "selbeVio.eSign";
        public const string eReceiptApplicationContext = "selbeVio.eReceipt";
        public const string ScanApplicationContext = "selbeVio.Scan";
    }
}
