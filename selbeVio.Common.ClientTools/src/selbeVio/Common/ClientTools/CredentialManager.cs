using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using CredentialManagement;

namespace selbeVio.Common.ClientTools
{
    class CredentialManager
    {
        /// <summary>
        /// The password is stored as DPAPI data for the current user, with the first active
        /// adapter's MAC address as entropy, so it reads back only for the same user while that
        /// adapter comes first.
        /// </summary>
        public void Save(SelbevioCredential selbevioCredential)
        {
            // This information is what says this particular Credential item is for
            var credential = new Credential();
            credential.Username = selbevioCredential.UserID;

            var jsonSecuredCredential = SerializeData(selbevioCredential.Secured);
            // If no adapter is up the entropy is null and protection uses none, so Load must see
            // the same condition.
            credential.Password = Protect(jsonSecuredCredential, GetMacAddress());

            credential.PersistanceType = PersistanceType.LocalComputer;
            credential.Type = CredentialType.Generic;
            // The target is the application context, so each client keeps its own cached entry.
            credential.Target = selbevioCredential.ApplicationContext;
            credential.Description = "Selbevio " + selbevioCredential.ApplicationContext + " cached credentials";

            // This is the command to save the credentials out to the store
            credential.Save();
        }

        /// <summary>
        /// Reads by ClientConnectionScope.ApplicationContext, which must be set before calling;
        /// with no entry it returns an empty credential with a non-null Secured.
        /// </summary>
        public SelbevioCredential Load()
        {
            // This information is what says to look for a username and password pertaining to the current application context
            var credential = new Credential();
            credential.PersistanceType = PersistanceType.LocalComputer;
            credential.Type = CredentialType.Generic;
            credential.Target = ClientConnectionScope.ApplicationContext;

            // Try and see if the credential exists
            if (credential.Exists())
            {
                // If it exists, load it
                credential.Load();

                // Fails with CryptographicException when the user or first active MAC differs from
                // when it was saved.
                var jsonSecuredCredential = Unprotect(credential.Password, GetMacAddress());

                var identiCred = DeserializeData<SecuredCredential>(jsonSecuredCredential);

                return new SelbevioCredential(credential.Username, identiCred.Password, credential.Target);
            }

            return new SelbevioCredential();
        }

        /// <summary>
        /// Deletes by the current ApplicationContext, so it has to match the context used by Save.
        /// </summary>
        public static void Delete()
        {
            var credential = new Credential();
            credential.PersistanceType = PersistanceType.LocalComputer;
            credential.Type = CredentialType.Generic;
            credential.Target = ClientConnectionScope.ApplicationContext; 

            credential.Delete();
        }

        /// <param name="clearText">Data that needs to be encrypted</param>
        /// <param name="optionalEntropy">Description of the data being encrypted. 
        ///     The same description must be passed to the method to unprotect the data</param>
        /// <param name="scope">Optional parameter that defines the scope of data protection applied.
        ///     If not defined protection applies to the current user.</param>
        private string Protect(string clearText, string optionalEntropy = null, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (clearText == null)
            {
                throw new ArgumentNullException("clearText");
            }

            var data = Encoding.UTF8.GetBytes(clearText);
            // Null or empty entropy becomes no entropy at all, so both cases unprotect alike.
            var optionalEntropyBytes = string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy);
            var encryptedValue = System.Security.Cryptography.ProtectedData.Protect(data, optionalEntropyBytes, scope);

            return Convert.ToBase64String(encryptedValue);
        }


        /// <param name="encryptedText">Data that needs to be decrypted</param>
        /// <param name="optionalEntropy">Description of the data being encrypted. Must be
        ///     the same value that was used to encrypt the data</param>
        /// <param name="scope">Optional parameter. Defines the scope of data protection
        ///     that was applied. If not defined protection is applied to the current user.</param>
        private string Unprotect(string encryptedText, string optionalEntropy = null, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (encryptedText == null)
            {
                throw new ArgumentNullException("encryptedText");
            }
            var encryptedValue = Convert.FromBase64String(encryptedText);
            var clearBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptedValue, string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy), scope);
            return Encoding.UTF8.GetString(clearBytes);
        }

        private string SerializeData<T>(T data)
        {
            using (var msObj = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                ser.WriteObject(msObj, data);
                msObj.Position = 0;

                var byteArray = msObj.ToArray();
                msObj.Close();
                return Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            }
        }

        private T DeserializeData<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(stream);
            }
        }

        private string GetMacAddress()
        {
            // Takes the first adapter that is up in enumeration order, which may differ from the
            // one ClientLicensing.GetMACAddress reports.
            return System.Net.NetworkInformation.NetworkInterface
                            .GetAllNetworkInterfaces()
                            .Where(nic => nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                            .Select(nic => nic.GetPhysicalAddress().ToString())
                            .FirstOrDefault();
        }

    }

    [Serializable]
    public class SelbevioCredential
    {
        public string UserID { get; set; }
        public string ApplicationContext { get; set; }
        public SecuredCredential Secured { get; set; }

        public SelbevioCredential()
        {
            Secured = new SecuredCredential();
        }

        public SelbevioCredential(string userID, string password, string applicationContext)
        {
            UserID = userID;
            Secured = new SecuredCredential();
            Secured.Password = password;
            ApplicationContext = applicationContext;
        }
    }

    public class SecuredCredential
    {
        public string Password { get; set; }
    }
}
