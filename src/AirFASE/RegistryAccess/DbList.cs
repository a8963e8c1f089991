/*
 * Reads and writes a list of database entries kept under one fixed local-machine registry key. The
 * key holds a count value and numbered subkeys 1..N, and each subkey holds a DSN, a user,
 * encrypted password bytes and a system type. GetLogonDatabaseList returns just the DSNs whose
 * ODBC data source information loads, and it logs every problem. ReadFromRegistry builds full
 * items with decrypted passwords, and it either throws or tolerates bad data depending on its
 * flag. WriteToRegistry deletes the whole key and rewrites it from a list. Problems reach callers
 * either through Throw* helpers or through Log* helpers that write to a file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using EvteFen.ProductInfo;
using AirFASE.Logger;

namespace AirFASE.RegistryAccess
{
    /// <summary>
    /// Every member is static, and each call creates its own RegistryValues, so no state is shared
    /// between calls.
    /// </summary>
    public class DbList
    {
        #region Constants

        // AirFASE system registry key...
        private const string REGKEY_AIRFASE_PRODUCT = @"SOFTWARE\Ralsaro - Zenritro Controls\AirFASE\B";

        // Subkey for database list...
        private const string REGKEY_DATABASES = @"\Databases";

        // REGKEY_DATABASES Values...
        private const string REGKEY_DB_COUNT = "NBDatabases";
        /// <summary>
        /// Value names read from and written to each numbered database subkey.
        /// </summary>
        private const string REGKEY_DB_DSN   = "SYSTEM_DSN";
        private const string REGKEY_DB_USER  = "SYSTEM_USER";
        private const string REGKEY_DB_PWD   = "SYSTEM_PWD";
        private const string REGKEY_DB_TYPE  = "SYSTEM_TYPE";

        #endregion


        #region Logon Database List

        /// <summary>
        /// Problems are logged, never thrown. A missing root key or an unreadable count returns
        /// false with lstDatabases null. A bad single entry is skipped and makes the result false,
        /// while the remaining DSNs are still returned in subkey order.
        /// </summary>
        public static bool GetLogonDatabaseList(out string[] lstDatabases)
        {
            List<string> lstDbs = new List<string>();
            bool bRetVal = true;
            lstDatabases = null;

            RegistryValues rvals = new RegistryValues();

            // Open registry key (local machine)...
            string strRkey = REGKEY_AIRFASE_PRODUCT + REGKEY_DATABASES;
            using (RegistryKey rkey = rvals.OpenLocalMachineKeyRead(strRkey))
            {
                if (rkey == null)
                {
                    LogMissingKeyException("GetLogonDatabaseList", strRkey);
                    return false;
                }

                // Get list of known databases...
                int nItems = 0;
                string strKeyVal = rkey.GetValue(REGKEY_DB_COUNT) as string;
                // TryParse also fails on null, so a missing count and a non-numeric count both end
                // here. A count of 0 or less parses, leaves the loop unrun, and yields an empty
                // array and true.
                if (!Int32.TryParse(strKeyVal, out nItems))
                {
                    LogMissingValueException("GetLogonDatabaseList", strRkey, REGKEY_DB_COUNT);
                    return false;
                }

                // Process entries (1-based index)...
                for (int nDb = 1; nDb <= nItems; nDb++)
                {
                    // Subkeys are named by the decimal index; a count of 3 reads subkeys "1", "2"
                    // and "3". A gap in the numbering is logged as a missing key and the loop goes
                    // on to the next index.
                    string strSubKey = nDb.ToString();
                    string strRkeyDb = strRkey + @"\" + strSubKey;

                    using (RegistryKey rkeyDb = rkey.OpenSubKey(strSubKey))
                    {
                        if (rkeyDb == null)
                        {
                            LogMissingKeyException("GetLogonDatabaseList", strRkeyDb);
                            bRetVal = false;
                            continue;
                        }
                        try
                        {
                            // DSN...
                            string strDSN = rkeyDb.GetValue(REGKEY_DB_DSN) as string;
                            if (strDSN == null)
                            {
                                LogMissingValueException("GetLogonDatabaseList", strRkeyDb, REGKEY_DB_DSN);
                                bRetVal = false;
                                continue;
                            }

                            // Get ODBC Data Source information (nothing to return here)...
                            string strDescription, strUserName, strDatabase, strServer;
                            // Only the success of the lookup matters here, and the out values are
                            // discarded. A DSN is listed only when its data source can be looked
                            // up.
                            if (!ODBCInfo.GetDSNInfo(strDSN, out strDescription, out strUserName, out strDatabase, out strServer))
                            {
                                LogODBCLoadError("GetLogonDatabaseList", strSubKey, strDSN);
                                bRetVal = false;
                                continue;
                            }

                            lstDbs.Add(strDSN);
                        }
                        finally
                        {
                            // The continue statements in the try block still run this finally, so
                            // each subkey is closed before the next iteration.
                            rkeyDb.Close();
                        }
                    }
                }

                // This line is reached even when some entries failed, so a false return can come
                // with a partial list.
                lstDatabases = lstDbs.ToArray();
            }
            return bRetVal;
        }

        #endregion


        #region Database List

        /// <summary>
        /// Each item carries the subkey index, DSN, user, decrypted password and system type, plus
        /// the server and database from the ODBC lookup. With IgnoreErrors false, a missing root
        /// key, count, subkey, DSN, user or password, or a failed decryption, throws. With it true,
        /// a missing root key or count returns an empty list, a missing subkey is skipped, and a
        /// missing user or password goes into the item as null.
        /// </summary>
        public static List<DbListItem> ReadFromRegistry(bool IgnoreErrors)
        {
            List<DbListItem> lstDbItems = new List<DbListItem>();

            RegistryValues rvals = new RegistryValues();

            // Open registry key (local machine)...
            string strRkey = REGKEY_AIRFASE_PRODUCT + REGKEY_DATABASES;
            using (RegistryKey rkey = rvals.OpenLocalMachineKeyRead(strRkey))
            {
                if (rkey == null)
                {
                    if (!IgnoreErrors)
                        ThrowMissingKeyException(strRkey);
                    return lstDbItems;
                }

                // Get list of known databases...
                int nItems = 0;
                string strItemVal = rkey.GetValue(REGKEY_DB_COUNT) as string;
                // A count of 0 gives an empty list and no error.
                if (strItemVal == null || !Int32.TryParse(strItemVal, out nItems))
                {
                    if (!IgnoreErrors)
                        ThrowMissingValueException(strRkey, REGKEY_DB_COUNT);
                    return lstDbItems;
                }

                // Process entries (1-based index)...
                for (int nDb = 1; nDb <= nItems ; nDb++)
                {
                    string strSubKey = nDb.ToString();
                    string strRkeyDb = strRkey + @"\" + strSubKey;

                    using (RegistryKey rkeyDb = rkey.OpenSubKey(strSubKey))
                    {
                        if (rkeyDb == null)
                        {
                            if (!IgnoreErrors)
                                ThrowMissingKeyException(strRkeyDb);
                            continue;
                        }
                        try
                        {
                            // DSN...
                            string strDSN = rkeyDb.GetValue(REGKEY_DB_DSN) as string;
                            // With IgnoreErrors true a missing DSN, user or password passes
                            // through as null; a null DSN then fails the ODBC lookup and is skipped.
                            if (strDSN == null && !IgnoreErrors)
                                ThrowMissingValueException(strRkeyDb, REGKEY_DB_DSN);

                            // User...
                            string strUser = rkeyDb.GetValue(REGKEY_DB_USER) as string;
                            if (strUser == null && !IgnoreErrors)
                                ThrowMissingValueException(strRkeyDb, REGKEY_DB_USER);

                            // Password...
                            byte[] arrPassword = rkeyDb.GetValue(REGKEY_DB_PWD) as byte[];
                            if (arrPassword == null && !IgnoreErrors)
                                ThrowMissingValueException(strRkeyDb, REGKEY_DB_PWD);

                            // System type...
                            string strSysType = rkeyDb.GetValue(REGKEY_DB_TYPE) as string;
                            // A missing or empty type falls back to SQLSERVER, so this value never
                            // causes an error.
                            if (String.IsNullOrEmpty(strSysType))
                                strSysType = "SQLSERVER";

                            // Decrypt password...
                            string strPassword = null;
                            if (arrPassword != null)
                            {
                                // With IgnoreErrors true, a failed decryption is not reported, and
                                // the item is still built with whatever strPassword holds
                                // afterwards.
                                if (!Encryption.DecryptString(arrPassword, out strPassword) || strPassword == null)
                                {
                                    if (!IgnoreErrors)
                                    {
                                        string strErr = String.Format(
                                            "Could not decrypt password for {0} database number {1} (DSN={2}, User={3})",
                                            AssemblyDetails.ProductName,
                                            strSubKey, strDSN, strUser);
                                        throw new Exception(strErr);
                                    }
                                }
                            }

                            // Get ODBC Data Source information...
                            string strDescription, strUserName, strDatabase, strServer;
                            // Unlike the checks above, this failure never throws, even with
                            // IgnoreErrors false. The entry is only logged and left out of the
                            // list.
                            if (!ODBCInfo.GetDSNInfo(strDSN, out strDescription, out strUserName, out strDatabase, out strServer))
                            {
                                LogODBCLoadError("ReadFromRegistry", strSubKey, strDSN);
                                continue;
                            }
                            
                            // Create List item...
                            DbListItem dbli = new DbListItem(nDb, strDSN, strUser, strPassword, strSysType, strServer, strDatabase);

                            // Done...
                            lstDbItems.Add(dbli);
                        }
                        finally
                        {
                            // This runs on the continue after a failed ODBC lookup and when an
                            // exception is thrown above.
                            rkeyDb.Close();
                        }
                    }
                }
            }
            return lstDbItems;
        }

        /// <summary>
        /// The strict form: any missing key or value, or a failed decryption, throws.
        /// </summary>
        public static List<DbListItem> ReadFromRegistry()
        {
            return ReadFromRegistry(false);
        }

        /// <summary>
        /// A linear search using an invariant, case-insensitive comparison. It returns the first
        /// match in subkey order, or null. Because it reads strictly, a broken entry anywhere in
        /// the registry throws here, even if it is not the one being looked for.
        /// </summary>
        public static DbListItem GetFromRegistry(string strDSN)
        {
            List<DbListItem> lstDbs = ReadFromRegistry();
            foreach (DbListItem dbLi in lstDbs)
            {
                if (dbLi.DSN.Equals(strDSN, StringComparison.InvariantCultureIgnoreCase))
                    return dbLi;
            }
            return null;
        }

        /// <summary>
        /// Replaces the whole database key. The existing key and its numbered subkeys are deleted
        /// first, then the count and subkeys 1..N are written in list order. Any failed step
        /// throws, and whatever was written before that step stays in the registry, while the old
        /// entries are already gone.
        /// </summary>
        public static void WriteToRegistry(List<DbListItem> lstDbItems)
        {
            RegistryValues rvals = new RegistryValues();

            // Delete [local machine] key for databases...
            string strRkey = REGKEY_AIRFASE_PRODUCT + REGKEY_DATABASES;
            // The key is opened only to test whether it exists, and it is closed before the delete
            // call.
            using (RegistryKey rkey = rvals.OpenLocalMachineKeyRead(strRkey))
            {
                if (rkey != null)
                {
                    rkey.Close();

                    if (!rvals.DeleteLocalMachineKey(strRkey))
                        throw new Exception(String.Format(
                            "Failed to remove old {0} database information from the registry", 
                            AssemblyDetails.ProductName));
                }
            }

            // Create [local machine] key for database...
            if (!rvals.CreateLocalMachineKey(strRkey))
                ThrowKeyCreationException(strRkey);

            // Add database count value...
            int nItems = lstDbItems.Count;
            // The count is stored as a string, which matches the readers, which fetch it as a
            // string and parse it.
            if (!rvals.SetLocalMachineValue(strRkey, REGKEY_DB_COUNT, nItems.ToString()))
                throw new Exception(String.Format(
                    "Failed to create new {0} registry value \"{1}\\{2}\"", 
                    AssemblyDetails.ProductName, strRkey, REGKEY_DB_COUNT));

            // Add details for each database (1-based index)...
            int nDbKey = 0;
            foreach (DbListItem dbLi in lstDbItems)
            {
                // Create [local machine] key for database...
                string strRkeyDb = String.Format("{0}\\{1}", strRkey, ++nDbKey);
                if (!rvals.CreateLocalMachineKey(strRkeyDb))
                    ThrowKeyCreationException(strRkeyDb);

                // Add DSN...
                if (!rvals.SetLocalMachineValue(strRkeyDb, REGKEY_DB_DSN, dbLi.DSN))
                    ThrowValueCreationException(strRkeyDb, REGKEY_DB_DSN, nDbKey);

                // Add user ID...
                if (!rvals.SetLocalMachineValue(strRkeyDb, REGKEY_DB_USER, dbLi.UserName))
                    ThrowValueCreationException(strRkeyDb, REGKEY_DB_USER, nDbKey);

                // Add encrypted password...
                byte[] arrPassword = Encryption.EncryptString(dbLi.Password);
                // The password is stored as bytes, which is why both readers fetch SYSTEM_PWD as
                // byte[] and pass it to DecryptString.
                if (arrPassword == null)
                {
                    string strErr = String.Format(
                        "Could not encrypt password for {0} database number {1} (DSN={2}, User={3})",
                        AssemblyDetails.ProductName, nDbKey, dbLi.DSN, dbLi.UserName);
                    throw new Exception(strErr);
                }
                if (!rvals.SetLocalMachineValue(strRkeyDb, REGKEY_DB_PWD, arrPassword))
                    ThrowValueCreationException(strRkeyDb, REGKEY_DB_PWD, nDbKey);

                // Add system type...
                rvals.SetLocalMachineValue(strRkeyDb, REGKEY_DB_TYPE, dbLi.SysType);
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Always throws. In ReadFromRegistry, the statements after a call to a Throw* helper
        /// therefore run only when IgnoreErrors is true.
        /// </summary>
        private static void ThrowMissingKeyException(string strKeyName)
        {
            throw new Exception(String.Format(
                "The {0} registry key [{1}] does not exist.", 
                AssemblyDetails.ProductName, strKeyName));
        }

        private static void ThrowMissingValueException(string strKeyName, string strItemName)
        {
            throw new Exception(String.Format(
                "The {0} registry key value [{1}\\{2}] is invalid or missing.", 
                AssemblyDetails.ProductName, strKeyName, strItemName));
        }

        private static void ThrowKeyCreationException(string strKeyName)
        {
            throw new Exception(String.Format(
                "Failed to create new {0} registry key \"{1}\"", 
                AssemblyDetails.ProductName, strKeyName));
        }

        /// <summary>
        /// The number in the message is the 1-based subkey index being written.
        /// </summary>
        private static void ThrowValueCreationException(string strKeyName, string strFieldName, int nDbNumber)
        {
            throw new Exception(String.Format(
                "Failed to create new {0} registry value \"{1}\\{2}\" for database number {3}", 
                AssemblyDetails.ProductName, strKeyName, strFieldName, nDbNumber));
        }

        /// <summary>
        /// Same message text as ThrowMissingKeyException, sent to LogError with the calling
        /// method's name instead of being thrown.
        /// </summary>
        private static void LogMissingKeyException(string strMethod, string strKeyName)
        {
            LogError(strMethod, String.Format(
                "The {0} registry key [{1}] does not exist.",
                AssemblyDetails.ProductName, strKeyName));
        }

        private static void LogMissingValueException(string strMethod, string strKeyName, string strItemName)
        {
            LogError(strMethod, String.Format(
                "The {0} registry key value [{1}\\{2}] is invalid or missing.",
                AssemblyDetails.ProductName, strKeyName, strItemName));
        }

        /// <summary>
        /// strKeyName here is the subkey index, such as "2", not a full key path.
        /// </summary>
        private static void LogODBCLoadError(string strMethod, string strKeyName, string strDSN)
        {
            LogError(strMethod, String.Format(
                "Failed to load ODBC information for {0} database number {1} DSN \"{2}\"", 
                AssemblyDetails.ProductName, strKeyName, strDSN));
        }

        /// <summary>
        /// Builds a logger per call; the log goes to LogFiles under the directory named by the
        /// USER_DATA_DIR machine value. With no value there, nothing is logged.
        /// </summary>
        private static void LogError(string strMethod, string strMessage)
        {
            RegistryValues rvals = new RegistryValues();
            string strUserDataDir = rvals.GetLocalMachineValue("USER_DATA_DIR");
            if (strUserDataDir == null)
                return;

            string strLogDir = Path.Combine(strUserDataDir, "LogFiles");
            AirFASE.Logger.Logger logger = new AirFASE.Logger.Logger(strLogDir, "RegistryAccess.log");

            // Written at error level, with the method name and message passed as arguments to the
            // format string.
            logger.PutLog(
                LoggerOptions.EL_ERROR,
                "Error in '{0}': {1}",
                strMethod,
                strMessage);
        }

        #endregion
    }
}
