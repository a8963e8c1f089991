using System;
using Microsoft.Win32;


namespace AirFASE.RegistryAccess
{
	/// <summary>
	/// Library functions used to obtain information from the host's ODBC data.
	/// </summary>
	public class ODBCInfo
	{
		/// <summary>
		/// The trailing backslash lets the DSN name be appended directly. The path is read through
		/// OpenLocalMachineKeyRead, so in a 64-bit process it resolves under Wow6432Node.
		/// </summary>
		private const string	REGKEY_ODBC_BASE		= @"SOFTWARE\ODBC\ODBC.INI\";
		private const string	REGKEY_ODBC_DATABASE	= "Database";
		private const string	REGKEY_ODBC_DESCRIPTION	= "Description";
		private const string	REGKEY_ODBC_LASTUSER	= "LastUser";
		private const string	REGKEY_ODBC_SERVER		= "Server";

		/// <summary>
		/// Searches the registry looking for information about the specified DSN.
		/// </summary>
		/// <param name="strDSN">DSN to look for</param>
		/// <param name="strDescription">Description recorded for the DSN</param>
		/// <param name="strUserName">Username recorded for the DSN</param>
		/// <param name="strDatabase">Database recorded for the DSN</param>
		/// <param name="strServer">Server recorded for the DSN</param>
		/// <returns>True if the DSN was found, false otherwise</returns>
		public static bool GetDSNInfo(string strDSN, out string strDescription, out string strUserName,
			out string strDatabase, out string strServer)
		{
			RegistryValues regVal = new RegistryValues();
			// An empty DSN would open the ODBC.INI key itself, which is no DSN
			RegistryKey regKey = String.IsNullOrEmpty(strDSN) ? null : regVal.OpenLocalMachineKeyRead(REGKEY_ODBC_BASE + strDSN);
			// On any failure all four outputs are null, and this includes a null or empty DSN.
			if ( regKey == null )
			{
				strDescription = null;
				strUserName = null;
				strDatabase = null;
				strServer = null;
				return false;
			}

			// Values that are missing or are not strings come back as null. The method still
			// returns true once the key has opened.
			strDescription = regKey.GetValue(ODBCInfo.REGKEY_ODBC_DESCRIPTION) as string;
			strUserName = regKey.GetValue(ODBCInfo.REGKEY_ODBC_LASTUSER) as string;
			strDatabase = regKey.GetValue(ODBCInfo.REGKEY_ODBC_DATABASE) as string;
			strServer = regKey.GetValue(ODBCInfo.REGKEY_ODBC_SERVER) as string;

			regKey.Close();
			return true;
		}
	}
	/// <summary>
	/// Class for holding information about the laptop's DbList entries.
	/// </summary>
	public class DbListItem
	{
		/// <summary>
		/// Fields are set only by the constructors, and there are no setters.
		/// </summary>
		private int			m_nDbNumber;
		private string		m_strDSN;
		private string		m_strUserName;
		private string		m_strPassword;
		private string		m_strSysType;
		private string		m_strServer;
		private string		m_strDatabase;

		/// <summary>
		/// This constructor is used when the DB Number and connection type (Oracle/SQL Server)
		/// are irrelevant e.g. to connect to TPS Team DB.
		/// </summary>
		/// <param name="strDSN">DSN to connect to</param>
		/// <param name="strUserName">User to access DSN as</param>
		/// <param name="strPassword">Password for user - as provided, so may have ability to be decrypted</param>
		/// <param name="strSysType">Type of DB system</param>
		public DbListItem(string strDSN, string strUserName, string strPassword, string strSysType)
		{
			// If created with this method, the DB N is irrelavent
			this.m_nDbNumber = 0;
			this.m_strDSN = strDSN;
			this.m_strUserName = strUserName;
			// Stored exactly as passed, and no decryption happens here.
			this.m_strPassword = strPassword;
			this.m_strSysType = strSysType;

			// With this constructor Server and Database are empty strings, never null.
			this.m_strServer = string.Empty;
			this.m_strDatabase = string.Empty;
		}

		/// <summary>
		/// This constructor is used when individual elements e.g. SQL Server server/database
		/// are important to calling functions.
		/// </summary>
		/// <param name="nDbNumber">DB number in file</param>
		/// <param name="strDSN">DSN to connect to</param>
		/// <param name="strUserName">User to access DSN as</param>
		/// <param name="strPassword">Password for user - as provided, so may have ability to be decrypted</param>
		/// <param name="strSysType">Type of DB system</param>
		public DbListItem(int nDbNumber, string strDSN, string strUserName, string strPassword, string strSysType, string strServer, string strDatabase)
		{
			// Server and Database are taken as given and may be null.
			this.m_nDbNumber = nDbNumber;
			this.m_strDSN = strDSN;
			this.m_strUserName = strUserName;
			this.m_strPassword = strPassword;
			this.m_strSysType = strSysType;
			this.m_strServer = strServer;
			this.m_strDatabase = strDatabase;
		}

		/// <summary>
		/// Database number in file (lines in DbList.dll correspond to DB numbers)
		/// </summary>
		public int DbNumber
		{
			get { return this.m_nDbNumber; }
		}

		/// <summary>
		/// ODBC connection information
		/// </summary>
		public string DSN
		{
			get { return this.m_strDSN; }
		}

		/// <summary>
		/// ODBC connection information
		/// </summary>
		public string UserName
		{
			get { return this.m_strUserName; }
		}

		/// <summary>
		/// ODBC connection information
		/// </summary>
		public string Password
		{
			get { return this.m_strPassword; }
		}

		/// <summary>
		/// ODBC connection information - "SQL_SERVER" for SQL Server
		/// </summary>
		public string SysType
		{
			get { return this.m_strSysType; }
		}

		/// <summary>
		/// SQL Server connection information
		/// </summary>
		public string Server
		{
			get { return this.m_strServer; }
		}

		/// <summary>
		/// SQL Server connection information
		/// </summary>
		public string Database
		{
			get { return this.m_strDatabase; }
		}
	
	}

}
