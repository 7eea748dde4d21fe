using System;
using System.Configuration;
using System.Data;
using System.IO;
using selbeVio.Common.ClientTools;

namespace selbeVio.Common.VirtualPrinterFramework
{
	/// <summary>
	/// Sets up the virtual printers of the printer driver. The driver's folder (setting selbeVioPrinterPath)
	/// holds the installed driver version and one settings file per printer; LaunchersPath is the folder of
	/// the applications the printers start. Relative settings resolve against the host's folder.
	/// </summary>
	public class VirtualPrinter
	{
		const string PrinterExtension = ".printer";

		public static string selbeVioPrinterPath => FromSetting("selbeVioPrinterPath");

		public static string LaunchersPath => FromSetting("LaunchersPath");

		static string VersionFile => Path.Combine(selbeVioPrinterPath, "version.txt");

		public static bool IsAVersionInstalled => File.Exists(VersionFile);

		static string FromSetting(string name) =>
			Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[name]));

		static string SettingsFile(string printerName) => Path.Combine(selbeVioPrinterPath, printerName + PrinterExtension);

		/// <summary>
		/// An empty settings set: per table (the driver's settings groups) rows of section, key and value.
		/// </summary>
		public static DataSet CreateSettingsDataSet()
		{
			DataSet settings = new DataSet("Settings");
			foreach (string table in new[] { "Setup", "General", "Save", "App", "Text" })
			{
				settings.Tables.Add(table).Columns.AddRange(new[] { new DataColumn("Section"), new DataColumn("Key"), new DataColumn("Value") });
			}
			return settings;
		}

		/// <summary>
		/// True when the installed driver is older than the given version.
		/// </summary>
		public bool NeedsUpgrade(string version)
		{
			string installed = File.ReadAllText(VersionFile).Trim();
			Write(string.Format("Driver version {0}, needed {1}", installed, version));
			return new Version(installed) < new Version(version);
		}

		/// <summary>
		/// True when the driver has a printer of this name.
		/// </summary>
		public bool IsZanPrinter(string name) => File.Exists(SettingsFile(name));

		/// <summary>
		/// Adds one printer per settings set, named by its Setup printername; a name already there fails.
		/// </summary>
		public void Add(DataSet[] settings)
		{
			foreach (DataSet printer in settings)
			{
				string name = (string)printer.Tables["Setup"].Select("Key = 'printername'")[0]["Value"];
				if (IsZanPrinter(name))
				{
					throw new InvalidOperationException(string.Format("Printer {0} already exists", name));
				}
				Write(string.Format("Adding printer {0}", name));
				printer.WriteXml(SettingsFile(name), XmlWriteMode.WriteSchema);
			}
		}

		public void Delete(string name)
		{
			if (IsZanPrinter(name))
			{
				Write(string.Format("Deleting printer {0}", name));
				File.Delete(SettingsFile(name));
			}
		}

		public void DeleteAll()
		{
			foreach (string file in Directory.GetFiles(selbeVioPrinterPath, "*" + PrinterExtension))
			{
				Delete(Path.GetFileNameWithoutExtension(file));
			}
		}

		static void Write(string message) => Log.Logger?.Write(LogFile.Priority.Information, message);
	}
}
