/*
 * Checks how `DbList` joins a numbered list of databases with the ODBC DSN entries in HKLM. It
 * covers reading the list back, finding one entry, and building the logon list. It also covers how
 * each kind of broken list behaves, depending on whether errors are ignored, and what reaches the
 * error log. xUnit builds a new instance for each test, so the constructor writes both DSNs before
 * every test. Each test then writes its own list, which replaces the one left by the previous
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AirFASE.RegistryAccess;

using Xunit;

namespace RegistryAccess.Tests
{
	/// <summary>
	/// The list key and the log file have fixed names, so these tests share the collection's
	/// `TestStore` and run one after another.
	/// </summary>
	[Collection("Registry")]
	public class DbListTests
	{
		/// <summary>
		/// The list sits here: a count value named NBDatabases and one numbered subkey per entry,
		/// starting at `\1`.
		/// </summary>
		private const string DatabasesKey = TestStore.ProductKey + @"\Databases";

		private readonly RegistryValues m_regValues = new RegistryValues();

		/// <summary>
		/// The fixture parameter makes xUnit set up the temporary store before the DSNs are
		/// written.
		/// </summary>
		public DbListTests(TestStore testStore)
		{
			WriteDSN("FlightData", "dbhost", "FLIGHTS");
			WriteDSN("Maintenance", "dbhost2", "MAINT");
		}

		/// <summary>
		/// Writes the four values that `ODBCInfo.GetDSNInfo` hands back; `LastUser` comes back as
		/// the user name.
		/// </summary>
		private void WriteDSN(string strDSN, string strServer, string strDatabase)
		{
			string strKey = @"SOFTWARE\ODBC\ODBC.INI\" + strDSN;
			m_regValues.SetLocalMachineValue(strKey, "Description", strDSN + " data");
			m_regValues.SetLocalMachineValue(strKey, "LastUser", "analyst");
			m_regValues.SetLocalMachineValue(strKey, "Database", strDatabase);
			m_regValues.SetLocalMachineValue(strKey, "Server", strServer);
		}

		/// <summary>
		/// Builds the user name and password from the DSN, so every field shows which entry it came
		/// from, e.g. "Maintenance" gives "user Maintenance" and "pwd Maintenance".
		/// </summary>
		private static void WriteList(params string[] arrDSNs)
		{
			DbList.WriteToRegistry(arrDSNs.Select(strDSN =>
				new DbListItem(strDSN, "user " + strDSN, "pwd " + strDSN, "ORACLE")).ToList());
		}

		[Fact]
		public void OdbcLookupGivesTheDsnDetails()
		{
			string strDescription, strUserName, strDatabase, strServer;

			Assert.True(ODBCInfo.GetDSNInfo("FlightData", out strDescription, out strUserName, out strDatabase, out strServer));

			Assert.Equal(new[] { "FlightData data", "analyst", "FLIGHTS", "dbhost" },
				new[] { strDescription, strUserName, strDatabase, strServer });
		}

		[Fact]
		public void TheListIsWrittenAndReadBack()
		{
			WriteList("FlightData", "Maintenance");

			// `false` means a broken list throws rather than being skipped.
			List<DbListItem> lstItems = DbList.ReadFromRegistry(false);

			Assert.Equal(2, lstItems.Count);
			DbListItem dbLi = lstItems[1];
			// `DbNumber` counts from 1 in list order. `Server` and `Database` are not in the
			// written items; they come from the DSN entry.
			Assert.Equal(new object[] { 2, "Maintenance", "user Maintenance", "pwd Maintenance", "ORACLE", "dbhost2", "MAINT" },
				new object[] { dbLi.DbNumber, dbLi.DSN, dbLi.UserName, dbLi.Password, dbLi.SysType, dbLi.Server, dbLi.Database });
			Assert.Equal(1, lstItems[0].DbNumber);
			Assert.Equal("pwd FlightData", lstItems[0].Password);
		}

		[Fact]
		public void OneDatabaseIsFoundWhateverItsCase()
		{
			WriteList("FlightData", "Maintenance");

			// An upper-case name still finds the "Maintenance" entry.
			DbListItem dbLi = DbList.GetFromRegistry("MAINTENANCE");

			Assert.Equal("Maintenance", dbLi.DSN);
			Assert.Equal("MAINT", dbLi.Database);
		}

		[Fact]
		public void TheLogonListHoldsEveryDsnWhenAllResolve()
		{
			WriteList("FlightData", "Maintenance");
			string[] arrDatabases;

			Assert.True(DbList.GetLogonDatabaseList(out arrDatabases));

			Assert.Equal(new[] { "FlightData", "Maintenance" }, arrDatabases);
		}

		[Fact]
		public void LookupsOfWhatIsNotThereGiveNullOrFalse()
		{
			WriteList("FlightData");
			string strDescription, strUserName, strDatabase, strServer;

			// On failure every out value is null.
			Assert.False(ODBCInfo.GetDSNInfo("Unknown", out strDescription, out strUserName, out strDatabase, out strServer));
			Assert.Null(strServer);
			// The Maintenance DSN exists in ODBC but is not in the list, so the lookup gives null.
			Assert.Null(DbList.GetFromRegistry("Maintenance"));
		}

		[Fact]
		public void WritingAgainReplacesTheListAndAnEntryWithoutTypeReadsAsSqlServer()
		{
			WriteList("FlightData", "Maintenance");

			// A second write replaces the whole list, and a null system type reads back as
			// "SQLSERVER".
			DbList.WriteToRegistry(new List<DbListItem> { new DbListItem("Maintenance", "user", "pwd", null) });

			DbListItem dbLi = Assert.Single(DbList.ReadFromRegistry(false));
			Assert.Equal("Maintenance", dbLi.DSN);
			Assert.Equal("SQLSERVER", dbLi.SysType);
		}

		[Fact]
		public void ABrokenListThrowsUnlessErrorsAreIgnored()
		{
			// Missing list key...
			m_regValues.DeleteLocalMachineKey(DatabasesKey);
			// Each section breaks one part of the list. With `false` a plain `Exception` is
			// thrown; with `true` only the entries that can still be read come back.
			Assert.Throws<Exception>(() => DbList.ReadFromRegistry(false));
			Assert.Empty(DbList.ReadFromRegistry(true));

			// Missing count...
			WriteList("FlightData");
			m_regValues.DeleteLocalMachineValue(DatabasesKey, "NBDatabases", true);
			Assert.Throws<Exception>(() => DbList.ReadFromRegistry(false));
			Assert.Empty(DbList.ReadFromRegistry(true));

			// Missing numbered subkey...
			WriteList("FlightData", "Maintenance");
			m_regValues.DeleteLocalMachineKey(DatabasesKey + @"\1");
			// The message names the missing subkey. With errors ignored, entry 1 is dropped and
			// entry 2 is kept.
			Exception ex = Assert.Throws<Exception>(() => DbList.ReadFromRegistry(false));
			Assert.Contains(@"Databases\1] does not exist", ex.Message);
			Assert.Equal("Maintenance", Assert.Single(DbList.ReadFromRegistry(true)).DSN);

			// Missing value...
			WriteList("FlightData");
			m_regValues.DeleteLocalMachineValue(DatabasesKey + @"\1", "SYSTEM_PWD", true);
			ex = Assert.Throws<Exception>(() => DbList.ReadFromRegistry(false));
			Assert.Contains("SYSTEM_PWD", ex.Message);
			// A missing password value keeps the entry, with a null `Password`.
			Assert.Null(Assert.Single(DbList.ReadFromRegistry(true)).Password);

			// Missing DSN...
			WriteList("FlightData");
			m_regValues.DeleteLocalMachineValue(DatabasesKey + @"\1", "SYSTEM_DSN", true);
			Assert.Throws<Exception>(() => DbList.ReadFromRegistry(false));
			// Without its DSN the entry is dropped rather than kept half-filled.
			Assert.Empty(DbList.ReadFromRegistry(true));
		}

		[Fact]
		public void AnEntryWhoseDsnIsUnknownIsSkippedAndLogged()
		{
			// An unknown DSN is not one of the broken cases above. Even with `false` the entry is
			// skipped and logged, not thrown.
			WriteList("Unknown", "FlightData");

			Assert.Equal("FlightData", Assert.Single(DbList.ReadFromRegistry(false)).DSN);

			Assert.Contains(">E: Error in 'ReadFromRegistry': Failed to load ODBC information for AirFASE database number 1 DSN \"Unknown\"",
				TestStore.ReadLog());
		}

		[Fact]
		public void TheLogonListIsFalseWhenADsnDoesNotResolveOrTheListIsMissing()
		{
			WriteList("FlightData", "Unknown");
			string[] arrDatabases;

			// The result is false when any DSN fails to resolve, yet the array still holds the
			// ones that did. The log names entry 2 by its list number.
			Assert.False(DbList.GetLogonDatabaseList(out arrDatabases));
			Assert.Equal(new[] { "FlightData" }, arrDatabases);
			Assert.Contains("Error in 'GetLogonDatabaseList': Failed to load ODBC information for AirFASE database number 2 DSN \"Unknown\"",
				TestStore.ReadLog());

			m_regValues.DeleteLocalMachineKey(DatabasesKey);
			// With no list at all the result is false and the array is null.
			Assert.False(DbList.GetLogonDatabaseList(out arrDatabases));
			Assert.Null(arrDatabases);

			// ...and still false, not logged, without USER_DATA_DIR
			TestStore.WithoutUserDataDir(() => Assert.False(DbList.GetLogonDatabaseList(out arrDatabases)));
		}
	}
}
