/*
 * Tests `RegistryValues` against HKCU and HKLM. It covers product settings that prefer the current
 * user, string and byte values under named keys, and creating, listing and deleting keys. It also
 * covers failures reported through `ExMessage` and the log, and trimming of a log over 10 MB. HKLM
 * lives in the test's temporary folder, but HKCU is the user's real store, so each test removes
 * what it wrote there in a `finally` block.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using AirFASE.RegistryAccess;

using Microsoft.Win32;

using Xunit;

namespace RegistryAccess.Tests
{
	[Collection("Registry")]
	public class RegistryValuesTests
	{
		private readonly RegistryValues m_regValues = new RegistryValues();

		public RegistryValuesTests(TestStore testStore)
		{
		}

		[Fact]
		public void ProductSettingsComeFromCurrentUserThenLocalMachine()
		{
			string strUserItem = "UserItem" + Guid.NewGuid().ToString("N");
			string strMachineItem = "MachineItem" + Guid.NewGuid().ToString("N");
			// Noted first so that cleanup removes the vendor key from HKCU only if this test
			// created it.
			bool bHadProductKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Ralsaro - Zenritro Controls") != null;
			try
			{
				// The setters without a key name write under `TestStore.ProductKey`, as the
				// cleanup below shows.
				Assert.True(m_regValues.SetLocalMachineValue(strUserItem, "machine"));
				Assert.True(m_regValues.SetCurrentUserValue(strUserItem, "user"));
				Assert.True(m_regValues.SetLocalMachineValue(strMachineItem, "machine only"));

				// The current user's value wins; the machine value is used only when the user has
				// none.
				Assert.Equal("user", m_regValues.GetValue(strUserItem));
				Assert.Equal("machine only", m_regValues.GetValue(strMachineItem));
			}
			finally
			{
				m_regValues.DeleteCurrentUserValue(TestStore.ProductKey, strUserItem);
				if (!bHadProductKey)
					m_regValues.DeleteCurrentUserKey(@"SOFTWARE\Ralsaro - Zenritro Controls");
			}
		}

		[Fact]
		public void ValuesUnderANamedKeyAreSetAndRead()
		{
			string strKey = TestStore.NewKey();
			byte[] arrUser = { 1, 2, 3 };
			byte[] arrMachine = { 4, 5 };
			byte[] arrRead;
			try
			{
				Assert.True(m_regValues.SetCurrentUserValue(strKey, "Text", "user text"));
				Assert.True(m_regValues.SetCurrentUserValue(strKey, "Bytes", arrUser));
				Assert.True(m_regValues.SetLocalMachineValue(strKey, "Text", "machine text"));
				Assert.True(m_regValues.SetLocalMachineValue(strKey, "Bytes", arrMachine));
				Assert.True(m_regValues.SetLocalMachineValue(strKey, "MachineBytes", arrMachine));

				Assert.Equal("user text", m_regValues.GetCurrentUserValue(strKey, "Text"));
				Assert.Equal("machine text", m_regValues.GetLocalMachineValue(strKey, "Text"));
				m_regValues.GetLocalMachineValue(strKey, "Bytes", out arrRead);
				Assert.Equal(arrMachine, arrRead);

				// `GetValue` with a key name also reads HKCU first. "MachineBytes" exists only in
				// HKLM, so it falls back there.
				m_regValues.GetValue(strKey, "Bytes", out arrRead);
				Assert.Equal(arrUser, arrRead);
				m_regValues.GetValue(strKey, "MachineBytes", out arrRead);
				Assert.Equal(arrMachine, arrRead);

				// A string value is not handed out as bytes...
				m_regValues.GetCurrentUserValue(strKey, "Text", out arrRead);
				Assert.Null(arrRead);
			}
			finally
			{
				// Only HKCU needs deleting; the HKLM copy goes with the temporary folder.
				m_regValues.DeleteCurrentUserKey(strKey);
			}
		}

		[Fact]
		public void KeysAreCreatedListedAndDeleted()
		{
			string strKey = TestStore.NewKey();
			try
			{
				// Creating the child creates the missing parent as well. Names are compared
				// ignoring case.
				Assert.True(m_regValues.CreateCurrentUserKey(strKey + @"\Child"));
				Assert.True(m_regValues.CreateLocalMachineKey(strKey + @"\Child"));
				Assert.Equal(new[] { "Child" }, m_regValues.GetCurrentUserSubKeyNames(strKey), StringComparer.OrdinalIgnoreCase);
				Assert.Equal(new[] { "Child" }, m_regValues.GetLocalMachineSubKeyNames(strKey), StringComparer.OrdinalIgnoreCase);

				m_regValues.SetCurrentUserValue(strKey, "Item", "value");
				m_regValues.SetLocalMachineValue(strKey, "Item", "value");
				Assert.True(m_regValues.DeleteCurrentUserValue(strKey, "Item"));
				Assert.True(m_regValues.DeleteLocalMachineValue(strKey, "Item", true));
				Assert.Null(m_regValues.GetValue(strKey, "Item"));

				Assert.True(m_regValues.DeleteCurrentUserKey(strKey));
				Assert.True(m_regValues.DeleteLocalMachineKey(strKey));
				// Listing a key that no longer exists gives null, not an empty array.
				Assert.Null(m_regValues.GetCurrentUserSubKeyNames(strKey));
				Assert.Null(m_regValues.GetLocalMachineSubKeyNames(strKey));
			}
			finally
			{
				m_regValues.DeleteCurrentUserKey(strKey);
			}
		}

		[Fact]
		public void AFailedCallIsReportedAndLogged()
		{
			string strKey = TestStore.NewKey();

			// The key was never created, so the delete fails with false.
			Assert.False(m_regValues.DeleteLocalMachineKey(strKey));

			Assert.NotEqual(string.Empty, m_regValues.ExMessage);
			string strLog = TestStore.ReadLog();
			// Expects a "dd-Mon-yyyy hh:mm:ss>W:" line naming the method and the key.
			// `Substring(9)` drops the leading `SOFTWARE\`, and `[^"]*` accepts any prefix before
			// the rest. A stack trace follows: its first line is timestamped, later lines are
			// indented by at least 24 spaces, up to a frame in DeleteLocalMachineKey.
			Match match = Regex.Match(strLog,
				@"^\d\d-\w+-\d{4} \d\d:\d\d:\d\d>W: Exception in DeleteLocalMachineKey\(""[^""]*" +
				Regex.Escape(strKey.Substring(9)) + @"""\) : .+\r?\n\d\d-\w+-\d{4} \d\d:\d\d:\d\d>W: +at .+\r?\n( {24} *at .+\r?\n)*? {24} *at .+DeleteLocalMachineKey",
				RegexOptions.Multiline);
			Assert.True(match.Success, strLog);

			// Without USER_DATA_DIR the failure is still reported, though not logged...
			TestStore.WithoutUserDataDir(() =>
			{
				RegistryValues regValues = new RegistryValues();
				Assert.False(regValues.DeleteLocalMachineKey(strKey));
				Assert.NotEqual(string.Empty, regValues.ExMessage);
			});
		}

		[Fact]
		public void ALogOverTenMegabytesKeepsItsLastPart()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(TestStore.LogFile));
			// 99 characters plus a line break make at least 100 bytes a line. 110000 lines come to
			// at least 11,000,000 bytes, over 10 × 1024 × 1024 = 10,485,760.
			string strLine = new string('x', 99);
			using (StreamWriter sw = new StreamWriter(TestStore.LogFile, true))
			{
				for (int nLine = 0; nLine < 110000; nLine++)
					sw.WriteLine(strLine);
			}
			Assert.True(new FileInfo(TestStore.LogFile).Length > 10 * 1024 * 1024);

			// The failing call writes to the log, which is what trims it.
			m_regValues.DeleteLocalMachineKey(TestStore.NewKey());

			long nLength = new FileInfo(TestStore.LogFile).Length;
			// Trimmed to about 5 MB. The range allows a partial line to be cut off below and the
			// new entry to be added above.
			Assert.InRange(nLength, 5 * 1024 * 1024 - 200, 5 * 1024 * 1024 + 10000);
			string[] arrLines = File.ReadAllLines(TestStore.LogFile, Encoding.UTF8);
			// The first line is a whole line of x's, so the cut falls on a line boundary.
			Assert.Equal(strLine, arrLines[0]);
			Assert.Contains(arrLines, strText => strText.Contains(">W: Exception in DeleteLocalMachineKey"));
		}
	}
}
