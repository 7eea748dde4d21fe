// Stands in for the virtual printer driver's zvprtcfg utility: "zvprtcfg <printer> <group>.<key>=<value> ..."
// sets settings of a printer whose settings file lies in the utility's own folder (the driver folder).
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace PrinterDriver
{
    static class zvprtcfg
    {
        static int Main(string[] args)
        {
            try
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args[0] + ".printer");
                DataSet settings = new DataSet();
                settings.ReadXml(file);
                foreach (string[] setting in args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)))
                {
                    string[] name = setting[0].Split(new[] { '.' }, 2);
                    DataTable group = settings.Tables[name[0]];
                    DataRow row = group.Select(string.Format("Key = '{0}'", name[1].Replace("'", "''"))).FirstOrDefault()
                        ?? group.Rows.Add(group.Rows.Count > 0 ? group.Rows[0]["Section"] : name[0], name[1]);
                    row["Value"] = setting[1];
                }
                settings.WriteXml(file, XmlWriteMode.WriteSchema);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("zvprtcfg: " + ex.Message);
                return 1;
            }
        }
    }
}
