using System;
using System.IO;

using AirFASE.RegistryAccess;

using Xunit;

namespace RegistryAccess.Tests
{
	/// <summary>
	/// The database list and the error log live under fixed names, so the tests that use the
	/// registry run one at a time, in this collection.
	/// </summary>
	[CollectionDefinition("Registry")]
	public class RegistryCollection : ICollectionFixture<TestStore>
	{
	}

	/// <summary>
	/// Points the process's HKLM store (MONO_REGISTRY_PATH, read by Mono at the first registry
	/// call) and the product's USER_DATA_DIR at a temporary folder of the test run's own.
	/// </summary>
	public class TestStore : IDisposable
	{
		public const string ProductKey = @"SOFTWARE\Ralsaro - Zenritro Controls\AirFASE\B";

		public static readonly string Folder;

		static TestStore()
		{
			Folder = Path.Combine(Path.GetTempPath(), "RegistryAccessTests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
			new RegistryValues().SetLocalMachineValue("USER_DATA_DIR", Folder);
		}

		public static string LogFile
		{
			get { return Path.Combine(Folder, "LogFiles", "RegistryAccess.log"); }
		}

		/// <summary>
		/// A key name of the test's own, for HKCU (the user's store) and HKLM alike.
		/// </summary>
		public static string NewKey()
		{
			return @"SOFTWARE\RegistryAccessTests-" + Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Runs the action with the product's USER_DATA_DIR removed, then sets it again.
		/// </summary>
		public static void WithoutUserDataDir(Action action)
		{
			RegistryValues regValues = new RegistryValues();
			regValues.DeleteLocalMachineValue(ProductKey, "USER_DATA_DIR", true);
			try
			{
				action();
			}
			finally
			{
				regValues.SetLocalMachineValue("USER_DATA_DIR", Folder);
			}
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}

		public static string ReadLog()
		{
			return File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;
		}
	}
}
