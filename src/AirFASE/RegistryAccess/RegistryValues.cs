using System;

using Microsoft.Win32;

using System.IO;

using AirFASE.Logger;

namespace AirFASE.RegistryAccess
{
	/// <summary>
	/// This class contains functions related to the management
	/// of Ralsaro' common registry entries.  It allows client
	/// applications to retrieve and store values in either
	/// the HKEY_CURRENT_USER (HKCU) or HKEY_LOCAL_MACHINE (HKLM)
	/// segments of the registry.
	/// </summary>
	public class RegistryValues
	{
		private string m_strLastMessage = String.Empty;
		private string m_strLastStackTrace = String.Empty;
		private Logger.Logger m_oLogger = null;

		public string ExMessage
		{
			get
			{
				return m_strLastMessage;
			}
		}

		public string ExStackTrace
		{
			get
			{
				return m_strLastStackTrace;
			}
		}


		/// <summary>
		/// Retrieves a value named strItemName firstly from the HKCU and then
		/// (if not found) from HKLM, automatically using the company and
		/// product names defined in the assembly attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to retrieve.</param>
		/// <returns>The value or null if it was not found</returns>
		public string GetValue(string strItemName)
		{
			string strValue;

			// Only null falls through to HKLM. An empty string stored in HKCU is returned as
			// found.
			strValue = GetCurrentUserValue(strItemName);
			if (strValue == null)
				strValue = GetLocalMachineValue(strItemName);
			return strValue;
		}
		/// <summary>
		/// Retrieves a value named strItemName from the key strKeyName
		/// firstly from the HKCU and then (if not found) from HKLM.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item is stored</param>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <returns>The value or null if it was not found</returns>
		public string GetValue(string strKeyName, string strItemName)
		{
			string strValue;

			strValue = GetCurrentUserValue(strKeyName, strItemName);
			if (strValue == null)
				strValue = GetLocalMachineValue(strKeyName, strItemName);
			return strValue;
		}
		/// <summary>
		/// Retrieves a byte array value named strItemName from the key strKeyName
		/// firstly from the HKCU and then (if not found) from HKLM.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item is stored</param>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <param name="arrValue">The array of bytes in which the value is placed,
		/// a null value passed as arrValue will cause arrValue to be nulled</param>
		public void GetValue(string strKeyName, string strItemName, out byte[] arrValue)
		{
			arrValue = null;

			GetCurrentUserValue(strKeyName, strItemName, out arrValue);
			// A value of another kind in HKCU counts as missing here, so HKLM is tried.
			if (arrValue == null)
				GetLocalMachineValue(strKeyName, strItemName, out arrValue);
		}
		/// <summary>
		/// Retrieves a value named strItemName from the HKCU section
		/// of the registry, automatically using the company and
		/// product names defined in the assembly attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <returns>The value or null if it was not found</returns>
		public string GetCurrentUserValue(string strItemName)
		{
			string strValue = null;
			string strRegKey = EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey;
			// Reads are not wrapped in try/catch, unlike the Set methods, so exceptions from
			// OpenSubKey or GetValue reach the caller.
			RegistryKey regProductInfo = Registry.CurrentUser.OpenSubKey(strRegKey, false);

			if (regProductInfo != null)
			{
				object objValue;

				objValue = regProductInfo.GetValue(strItemName);
				// Non-string values come back as their ToString text, e.g. a DWORD 5 as "5".
				if (objValue != null)
					strValue = objValue.ToString();
				regProductInfo.Close();
			}
			return strValue;
		}

		/// <summary>
		/// Retrieves a value named strItemName from the key strKeyName
		/// firstly from the HKCU section of the registry
		/// </summary>
		/// <param name="strKeyName">The named key within which the item is stored</param>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <returns>The value or null if it was not found</returns>
		public string GetCurrentUserValue(string strKeyName, string strItemName)
		{
			string strValue = null;
			// HKCU paths are used as given. Only HKLM paths pass through GetHKLMx64Key.
			RegistryKey regProductInfo = Registry.CurrentUser.OpenSubKey(strKeyName, false);

			if (regProductInfo != null)
			{
				object objValue;

				objValue = regProductInfo.GetValue(strItemName);
				if (objValue != null)
					strValue = objValue.ToString();
				regProductInfo.Close();
			}
			return strValue;
		}
		/// <summary>
		/// Retrieves a byte array value named strItemName from the key strKeyName
		/// firstly from the HKCU section of the registry.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item is stored</param>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <param name="arrValue">The array of bytes in which the value is placed,
		/// a null value passed as arrValue will cause arrValue to be nulled</param>
		public void GetCurrentUserValue(string strKeyName, string strItemName, out byte[] arrValue)
		{
			arrValue = null;
			RegistryKey regProductInfo = Registry.CurrentUser.OpenSubKey(strKeyName, false);

			if (regProductInfo != null)
			{
				object objValue;

				objValue = regProductInfo.GetValue(strItemName);
				if (objValue != null)
				{
					RegistryValueKind Kind;

					// Only REG_BINARY values are returned. Any other kind leaves arrValue null.
					Kind = regProductInfo.GetValueKind(strItemName);

					if (Kind == RegistryValueKind.Binary)
						arrValue = (byte[])objValue;
				}
				regProductInfo.Close();
			}
		}
		/// <summary>
		/// Sets a named value to a named value in the HKCU section
		/// of the registry, automatically using the company and
		/// product names defined in the assembly attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="strValue">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetCurrentUserValue(string strItemName, string strValue)
		{
			ClearErrors();
			try
			{
				string strRegKey = EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey;
				// CreateSubKey opens the key if it already exists and creates it otherwise, so the
				// call needs write access to HKCU.
				RegistryKey regProductInfo = Registry.CurrentUser.CreateSubKey(strRegKey);

				if (regProductInfo == null)
				{
					return false;
				}

				// A null strValue makes SetValue throw. The catch below handles it and the method
				// returns false.
				regProductInfo.SetValue(strItemName, strValue, RegistryValueKind.String);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetCurrentUserValue(\"{0}\", \"{1}\")", strItemName, strValue));
			}
			return false;
		}
		/// <summary>
		/// Sets a named value to an array of doubles value
		/// in the HKCU section
		/// of the registry, automatically using the company and
		/// product names defined in the assembly attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="arrValues">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetCurrentUserValue(string strItemName, byte[] arrValues)
		{
			ClearErrors();
			try
			{
				string strRegKey = EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey;
				RegistryKey regProductInfo = Registry.CurrentUser.CreateSubKey(strRegKey);

				if (regProductInfo == null)
				{
					return false;
				}

				// A null array likewise throws and yields false.
				regProductInfo.SetValue(strItemName, arrValues, RegistryValueKind.Binary);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetCurrentUserValue(\"{0}\", byte array)", strItemName));
			}
			return false;
		}
		/// <summary>
		/// Sets a named value to a named value in the key strKeyName
		/// within the HKCU section of the registry.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item will be stored</param>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="strValue">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetCurrentUserValue(string strKeyName, string strItemName, string strValue)
		{
			ClearErrors();
			try
			{
				RegistryKey regProductInfo = Registry.CurrentUser.CreateSubKey(strKeyName);

				if (regProductInfo == null)
				{
					return false;
				}

				regProductInfo.SetValue(strItemName, strValue, RegistryValueKind.String);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetCurrentUserValue(\"{0}\", \"{1}\", \"{2}\")",
					strKeyName, strItemName, strValue));
			}
			return false;
		}
		/// <summary>
		/// Sets a named value to an array of doubles value within
		/// the key strKeyName in the HKCU section
		/// of the registry.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item will be stored</param>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="arrValues">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetCurrentUserValue(string strKeyName, string strItemName, byte[] arrValues)
		{
			ClearErrors();
			try
			{
				RegistryKey regProductInfo = Registry.CurrentUser.CreateSubKey(strKeyName);

				if (regProductInfo == null)
				{
					return false;
				}

				regProductInfo.SetValue(strItemName, arrValues, RegistryValueKind.Binary);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetCurrentUserValue(\"{0}\", \"{1}\", byte array)",
					strKeyName, strItemName));
			}
			return false;
		}
		/// <summary>
		/// Deletes the named entry <c>strValue</c> from the specified key.
		/// </summary>
		/// <param name="strKey">The full name of the key [in HKCU].</param>
		/// <param name="strValue">The entry to be deleted</param>
		/// <returns>TRUE if successful, FALSE otherwise (note, returns TRUE
		/// if the item did not exist.</returns>
		public bool DeleteCurrentUserValue(string strKey, string strValue)
		{
			ClearErrors();
			try
			{
				RegistryKey regPath = Registry.CurrentUser.OpenSubKey(strKey,
					true /* write access */);
				// A missing key returns false. A missing value under an existing key returns true,
				// because DeleteValue is told not to throw.
				if (regPath == null)
					return false;
				regPath.DeleteValue(strValue, false);
				regPath.Close();
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("DeleteCurrentUserValue(\"{0}\", \"{1}\")",
					strKey, strValue));
			}
			return false;
		}
		/// <summary>
		/// Retrieves a value named strItemName from the HKLM section of the registry,
		/// automatically using the company and product names defined in the assembly
		/// attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <returns>The value or null if it was not found</returns>
		public string GetLocalMachineValue(string strItemName)
		{
			string strValue = null;
			// In a 64-bit process the product key is read from the 32-bit view under Wow6432Node.
			string strRegKey = GetHKLMx64Key(
				EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey);
			RegistryKey regProductInfo = Registry.LocalMachine.OpenSubKey(strRegKey, false);

			if (regProductInfo != null)
			{
				object objValue;

				objValue = regProductInfo.GetValue(strItemName);
				if (objValue != null)
					strValue = objValue.ToString();
				regProductInfo.Close();
			}
			return strValue;
		}
		/// <summary>
		/// Retrieves a value named strItemName from the key strKeyName
		/// from the HKLM section of the registry.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item is stored</param>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <returns>The value or null if it was not found</returns>
		public string GetLocalMachineValue(string strKeyName, string strItemName)
		{
			string strValue = null;
			string strRegKey = GetHKLMx64Key(strKeyName);
			RegistryKey regProductInfo = Registry.LocalMachine.OpenSubKey(strRegKey, false);

			if (regProductInfo != null)
			{
				object objValue;

				objValue = regProductInfo.GetValue(strItemName);
				if (objValue != null)
					strValue = objValue.ToString();
				regProductInfo.Close();
			}
			return strValue;
		}
		/// <summary>
		/// Retrieves a byte array value named strItemName from the HKLM.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item is stored</param>
		/// <param name="strItemName">The named value to retrieve</param>
		/// <param name="arrValue">The array of bytes in which the value is placed,
		/// a null value passed as arrValue will cause arrValue to be nulled</param>
		public void GetLocalMachineValue(string strKeyName, string strItemName, out byte[] arrValue)
		{
			arrValue = null;
			string strRegKey = GetHKLMx64Key(strKeyName);
			RegistryKey regProductInfo = Registry.LocalMachine.OpenSubKey(strRegKey, false);

			if (regProductInfo != null)
			{
				object objValue;

				objValue = regProductInfo.GetValue(strItemName);
				if (objValue != null)
				{
					RegistryValueKind Kind;

					Kind = regProductInfo.GetValueKind(strItemName);

					if (Kind == RegistryValueKind.Binary)
						arrValue = (byte[])objValue;
				}
				regProductInfo.Close();
			}
		}
		/// <summary>
		/// The caller owns the returned key and must close it. The result is null when the key does
		/// not exist.
		/// </summary>
		internal RegistryKey OpenLocalMachineKeyRead(string strKeyName)
		{
			string strRegKey = GetHKLMx64Key(strKeyName);
			return Registry.LocalMachine.OpenSubKey(strRegKey, false);
		}
		/// <summary>
		/// Sets a named value to a named value in the HKLM section
		/// of the registry, automatically using the company and
		/// product names defined in the assembly attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="strValue">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetLocalMachineValue(string strItemName, string strValue)
		{
			ClearErrors();
			try
			{
				string strRegKey = GetHKLMx64Key(
					EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey);
				// Needs write access to HKLM. Without it CreateSubKey throws, and the catch
				// returns false with ExMessage set.
				RegistryKey regProductInfo = Registry.LocalMachine.CreateSubKey(strRegKey);

				if (regProductInfo == null)
				{
					return false;
				}

				regProductInfo.SetValue(strItemName, strValue, RegistryValueKind.String);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetLocalMachineValue(\"{0}\", \"{1}\")", strItemName, strValue));
			}
			return false;
		}
		/// <summary>
		/// Sets a named value to an array of doubles value
		/// in the HKLM section
		/// of the registry, automatically using the company and
		/// product names defined in the assembly attributes of this module.
		/// </summary>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="arrValues">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetLocalMachineValue(string strItemName, byte[] arrValues)
		{
			ClearErrors();
			try
			{
				string strRegKey = GetHKLMx64Key(
					EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey);
				RegistryKey regProductInfo = Registry.LocalMachine.CreateSubKey(strRegKey);

				if (regProductInfo == null)
				{
					return false;
				}

				regProductInfo.SetValue(strItemName, arrValues, RegistryValueKind.Binary);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetLocalMachineValue(\"{0}\", byte array)", strItemName));
			}
			return false;
		}
		/// <summary>
		/// Sets a named value to a named value in the key strKeyName
		/// within the HKLM section of the registry.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item will be stored</param>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="strValue">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetLocalMachineValue(string strKeyName, string strItemName, string strValue)
		{
			ClearErrors();
			try
			{
				string strRegKey = GetHKLMx64Key(strKeyName);
				RegistryKey regProductInfo = Registry.LocalMachine.CreateSubKey(strRegKey);

				if (regProductInfo == null)
				{
					return false;
				}

				regProductInfo.SetValue(strItemName, strValue, RegistryValueKind.String);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetLocalMachineValue(\"{0}\", \"{1}\", \"{2}\")",
					strKeyName, strItemName, strValue));
			}
			return false;
		}
		/// <summary>
		/// Sets a named value to an array of doubles value within
		/// the key strKeyName in the HKLM section
		/// of the registry.
		/// </summary>
		/// <param name="strKeyName">The named key within which the item will be stored</param>
		/// <param name="strItemName">The named value to set</param>
		/// <param name="arrValues">The new value to be set</param>
		/// <returns>True if the value has been set, false otherwise</returns>
		public bool SetLocalMachineValue(string strKeyName, string strItemName, byte[] arrValues)
		{
			ClearErrors();
			try
			{
				string strRegKey = GetHKLMx64Key(strKeyName);
				RegistryKey regProductInfo = Registry.LocalMachine.CreateSubKey(strRegKey);

				if (regProductInfo == null)
				{
					return false;
				}

				regProductInfo.SetValue(strItemName, arrValues, RegistryValueKind.Binary);
				regProductInfo.Close();
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("SetLocalMachineValue(\"{0}\", \"{1}\", byte array)",
					strKeyName, strItemName));
			}
			return false;
		}

		/// <summary>
		/// Returns a list of the names of the immediate subkeys of the specified key in HKCU.
		/// </summary>
		/// <param name="strKeyName">The full name of the key</param>
		/// <returns>The array of subkeys or null, if there are no subkeys or the key could
		/// not be opened.</returns>
		public string[] GetCurrentUserSubKeyNames(string strKeyName)
		{
			ClearErrors();
			try
			{
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey(strKeyName, false);
				if (regKey != null)
				{
					// An existing key with no subkeys yields an empty array. Null means the key
					// could not be opened or an exception occurred.
					string[] arrSubkeys = regKey.GetSubKeyNames();
					regKey.Close();
					return arrSubkeys;
				}
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("GetCurrentUserSubKeyNames(\"{0}\")", strKeyName));
			}
			return null;
		}
		/// <summary>
		/// Returns a list of the names of the immediate subkeys of the specified key in HKLM.
		/// </summary>
		/// <param name="strKeyName">The full name of the key</param>
		/// <returns>The array of subkeys or null, if there are no subkeys or the key could
		/// not be opened.</returns>
		public string[] GetLocalMachineSubKeyNames(string strKeyName)
		{
			ClearErrors();
			try
			{
				// HKLM listing goes through the same redirection as the value reads.
				string strRegKey = GetHKLMx64Key(strKeyName);
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey(strRegKey, false);
				if (regKey != null)
				{
					string[] arrSubkeys = regKey.GetSubKeyNames();
					regKey.Close();
					return arrSubkeys;
				}
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("GetLocalMachineSubKeyNames(\"{0}\")", strKeyName));
			}
			return null;
		}
		/// <summary>
		/// Creates a new registry key within HKCU, if that key already exists
		/// then it is overwritten.  Also provided here for completeness.
		/// </summary>
		/// <param name="strKeyName">The full name of the key to create</param>
		/// <returns>True if the operation succeeds, false otherwise.</returns>
		public bool CreateCurrentUserKey(string strKeyName)
		{
			ClearErrors();
			try
			{
				// An existing key is opened and closed again unchanged, and the call still returns
				// true.
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey(strKeyName);
				if (regKey == null)
					return false;
				regKey.Close();
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("CreateCurrentUserKey(\"{0}\")", strKeyName));
			}
			return false;
		}
		/// <summary>
		/// Creates a new registry key within HKLM, if that key already exists
		/// then it is overwritten.  Also provided here for completeness.
		/// </summary>
		/// <param name="strKeyName">The full name of the key to create</param>
		/// <returns>True if the operation succeeds, false otherwise.</returns>
		public bool CreateLocalMachineKey(string strKeyName)
		{
			ClearErrors();
			// Redirected outside the try, so the logged name is the redirected path.
			string strRegKey = GetHKLMx64Key(strKeyName);
			try
			{
				RegistryKey regKey = Registry.LocalMachine.CreateSubKey(strRegKey);
				if (regKey == null)
					return false;
				regKey.Close();
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("CreateLocalMachineKey(\"{0}\")", strRegKey));
			}
			return false;
		}
		/// <summary>
		/// Deletes the named key from HKCU, it does not ask for confirmation.
		/// </summary>
		/// <param name="strKeyName">The name of the key to delete</param>
		/// <returns>True if the operation succeeds, false otherwise.</returns>
		public bool DeleteCurrentUserKey(string strKeyName)
		{
			ClearErrors();
			try
			{
				// DeleteSubKeyTree throws when the key does not exist, so a missing key gives
				// false here.
				Registry.CurrentUser.DeleteSubKeyTree(strKeyName);
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("DeleteCurrentUserKey(\"{0}\")", strKeyName));
			}
			return false;
		}
		/// <summary>
		/// Deletes the named key from HKLM, it does not ask for confirmation.
		/// </summary>
		/// <param name="strKeyName">The name of the key to delete</param>
		/// <returns>True if the operation succeeds, false otherwise.</returns>
		public bool DeleteLocalMachineKey(string strKeyName)
		{
			ClearErrors();
			string strRegKey = GetHKLMx64Key(strKeyName);
			try
			{
				Registry.LocalMachine.DeleteSubKeyTree(strRegKey);
				return true;
			}
			catch (Exception ex)
			{
				ReportException(ex, string.Format("DeleteLocalMachineKey(\"{0}\")", strRegKey));
			}
			return false;
		}
		/// <summary>
		/// Delete a HKLM value.
		/// </summary>
		/// <param name="strItemName">The value to delete</param>
		/// <param name="bThrowOnMissingValue">true if an exception is to be thrown if the value does not exist</param>
		/// <returns>True if the operation succeeds, false otherwise.</returns>
		public bool DeleteLocalMachineValue(string strKeyName, string strItemName, bool bThrowOnMissingValue)
		{
			ClearErrors();
			string strRegKey = GetHKLMx64Key(strKeyName);
			try
			{
				// Opened for writing, so this needs HKLM write access in the view chosen by
				// GetHKLMx64Key.
				RegistryKey regProductInfo = Registry.LocalMachine.OpenSubKey(strRegKey, true /* write access */);

				if (regProductInfo == null)
				{
					return false;
				}

				try
				{
					// With bThrowOnMissingValue set, a missing value throws and is caught below,
					// giving false. The finally closes the key first.
					regProductInfo.DeleteValue(strItemName, bThrowOnMissingValue);
				}
				finally
				{
					regProductInfo.Close();
				}
				return true;
			}
			catch (Exception ex)
			{
				// normally registry access deined (no administrator account at this moment)
				ReportException(ex, string.Format("DeleteLocalMachineValue(\"{0}\", \"{1}\", {2})", strRegKey, strItemName, bThrowOnMissingValue));
			}
			return false;
		}

		// *************************************
		// There has been a number of occasions when an attempt to read a 32-bit registry
		// error has returned a "Value not set" message, despite the item being set.
		// The problem has been specifically related to the a Win2K3 machine and a 
		// 32-bit Command Prompt.
		// The following function provides a means to prevent this from occurring.
		private string GetHKLMx64Key(string strKeyName)
		{
			// Initialise result in case not 64-bit
			string strResult = strKeyName;

			// IntPtr.Size is 8 in a 64-bit process
			if (IntPtr.Size != 8)
				return strResult;

			// Find the start of the term "software" - the redirection only works
			// within the part of the key that begins with "software"
			int nSoftwareIdx = strKeyName.IndexOf(@"software", StringComparison.InvariantCultureIgnoreCase);
			// Could be one of those cases where the registry value/key line doesn't
			// have a "software" component e.g.::  HKCU\Control Panel\Desktop

			// Where a "software" component exists, make sure it is not already
			// redirected
			if ((nSoftwareIdx >= 0) && (-1 == strKeyName.IndexOf(@"Wow6432Node")))
			{
				// 8 is the length of "software". E.g. "SOFTWARE\ODBC\ODBC.INI\X" becomes
				// "SOFTWARE\Wow6432Node\ODBC\ODBC.INI\X", the 32-bit view.
				strResult = strKeyName.Insert(nSoftwareIdx + 8, @"\Wow6432Node");
			}

			// A 32-bit process, or a path without "software", gets the name back unchanged. The
			// "Wow6432Node" check is case-sensitive, so only that exact spelling stops a second
			// insertion.
			return strResult;
		}

		private void ClearErrors()
		{
			// Called at the start of every write, delete, create and subkey listing, so ExMessage
			// describes only the latest such call. The Get*Value reads do not clear it.
			m_strLastMessage = string.Empty;
			m_strLastStackTrace = String.Empty;
		}

		private void ReportException(Exception ex, string strCall)
		{
			string strExMessage = string.Format("Exception in {0}", strCall);

			// ExMessage and ExStackTrace hold only the last exception. They are set even when no
			// logger can be made.
			m_strLastMessage = ex.Message;
			m_strLastStackTrace = ex.StackTrace;

			// The logger is created on the first reported exception and reused afterwards.
			if (m_oLogger == null)
			{
				// Without USER_DATA_DIR there is no log folder, so nothing is logged
				string strUserDataDir = GetLocalMachineValue("USER_DATA_DIR");
				// m_oLogger stays null here, so a later report tries again once USER_DATA_DIR
				// exists.
				if (strUserDataDir == null)
					return;
				string strLogFilePath = Path.Combine(strUserDataDir, "LogFiles");
				m_oLogger = new Logger.Logger(strLogFilePath, "RegistryAccess.log");
			}

			// Each exception gives two warning entries: the call with its message, then the stack
			// trace.
			m_oLogger.PutLog(LoggerOptions.EL_WARN, "{0} : {1}", strExMessage, ex.Message);
			m_oLogger.PutLog(LoggerOptions.EL_WARN, "{0}", ex.StackTrace);
		}
	}
}
