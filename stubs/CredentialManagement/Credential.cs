// Stand-in for the CredentialManagement package (a wrapper of the Windows credential store):
// the credentials are kept in one file per user instead, a line per target.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public enum CredentialType
    {
        Generic = 1
    }

    public class Credential
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Target { get; set; }
        public string Description { get; set; }
        public PersistanceType PersistanceType { get; set; }
        public CredentialType Type { get; set; }

        internal static string StorePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManagement", "credentials");

        /// <summary>
        /// PersistanceType and Type are never read: every credential goes to the same file and
        /// outlives the session. The package instead hands PersistanceType to the Windows
        /// credential store, where a Session credential lasts only for the logon session.
        /// </summary>
        public bool Save()
        {
            var entries = ReadStore();
            entries[Target] = new[] { Username, Password, Description };
            WriteStore(entries);
            return true;
        }

        public bool Load()
        {
            if (!ReadStore().TryGetValue(Target, out var entry))
                return false;
            Username = entry[0];
            Password = entry[1];
            Description = entry[2];
            return true;
        }

        public bool Exists() => Target != null && ReadStore().ContainsKey(Target);

        public bool Delete()
        {
            var entries = ReadStore();
            if (Target == null || !entries.Remove(Target))
                return false;
            WriteStore(entries);
            return true;
        }

        private static Dictionary<string, string[]> ReadStore()
        {
            if (!File.Exists(StorePath))
                return new Dictionary<string, string[]>();
            return File.ReadAllLines(StorePath).Select(line => line.Split('\t').Select(Decode).ToArray())
                .ToDictionary(fields => fields[0], fields => fields.Skip(1).ToArray());
        }

        private static void WriteStore(Dictionary<string, string[]> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllLines(StorePath, entries.Select(e => string.Join("\t", new[] { e.Key }.Concat(e.Value).Select(Encode))));
        }

        private static string Encode(string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));

        private static string Decode(string value) => Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }
}
