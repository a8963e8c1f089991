using System;
using System.Collections.Generic;
using System.IO;

using AirFASE.RegistryAccess;

namespace DbListExample
{
	/// <summary>
	/// Writes an ODBC DSN and a database list of two entries to HKLM, then prints what the
	/// database list gives back. Run it with MONO_REGISTRY_PATH pointing at a folder of its own.
	/// </summary>
	class Program
	{
		static void Main()
		{
			RegistryValues regValues = new RegistryValues();
			string strUserDataDir = Path.Combine(Path.GetTempPath(), "DbListExample");
			regValues.SetLocalMachineValue("USER_DATA_DIR", strUserDataDir);

			// The first DSN is known to ODBC, the second is not...
			string strDSNKey = @"SOFTWARE\ODBC\ODBC.INI\FlightData";
			regValues.SetLocalMachineValue(strDSNKey, "Description", "Flight data");
			regValues.SetLocalMachineValue(strDSNKey, "LastUser", "analyst");
			regValues.SetLocalMachineValue(strDSNKey, "Database", "FLIGHTS");
			regValues.SetLocalMachineValue(strDSNKey, "Server", "dbhost");

			DbList.WriteToRegistry(new List<DbListItem> {
				new DbListItem("FlightData", "analyst", "s3cret", "SQLSERVER"),
				new DbListItem("Archive", "archivist", "old-pass", "SQLSERVER") });

			Console.WriteLine("ReadFromRegistry:");
			foreach (DbListItem dbLi in DbList.ReadFromRegistry())
				Print(dbLi);

			Console.WriteLine("GetFromRegistry(\"flightdata\"):");
			Print(DbList.GetFromRegistry("flightdata"));

			string[] arrDatabases;
			bool bAllResolved = DbList.GetLogonDatabaseList(out arrDatabases);
			Console.WriteLine("GetLogonDatabaseList: {0} [{1}]", bAllResolved, string.Join(", ", arrDatabases));
			Console.WriteLine("Errors logged in {0}", Path.Combine(strUserDataDir, "LogFiles", "RegistryAccess.log"));
		}

		private static void Print(DbListItem dbLi)
		{
			Console.WriteLine("  {0}: DSN={1} User={2} Password={3} Type={4} Server={5} Database={6}",
				dbLi.DbNumber, dbLi.DSN, dbLi.UserName, dbLi.Password, dbLi.SysType, dbLi.Server, dbLi.Database);
		}
	}
}
