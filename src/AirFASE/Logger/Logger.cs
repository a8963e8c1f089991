/*
 * Writes formatted, prefixed lines to a log file and, unless suppressed, to
 * System.Diagnostics.Trace. The constructors resolve the folder and create it if missing. Every
 * PutLog overload and TraceLog funnels into the three-argument PutLog, which builds the text and
 * passes it to WriteLog. WriteLog appends under a static lock and trims the file once it grows
 * past the maximum size.
 */
using System;
using System.IO;

using System.Threading;



namespace AirFASE.Logger
{
	internal class Logger
	{
		private string		m_strLogFileName;
		private string		m_strLogFileFolder;
		private string		m_strLogFilePath;
		/// <summary>
		/// Static, so WriteLog calls from every Logger instance in the process are serialised, not
		/// just calls on one object.
		/// </summary>
		private static object _objLocker = new Object();

		public string LogFile
		{
			get
			{ 
				return m_strLogFileName;
			}
	
		}
		public string LogFolder
		{
			get
			{ 
				return m_strLogFileFolder;
			}	
		}
		private string m_strLastError = String.Empty;

		/// <summary>
		/// The maximum file size is 10MB by default
		/// </summary>
		private int m_nMaxFileSize = 1024 * 1024 * 10;
		/// <summary>
		/// The minimum file size is 5MB by default
		/// </summary>
		private int m_nMinFileSize = 1024 * 1024 * 5;
	
		public Logger( string strFolder, string strFileName )
		{
			Initialise(strFolder, strFileName);
		}

		/// <summary>
		/// The folder comes from LOGFILES_DIR under the product key's Logger subkey in HKCU. If
		/// that is null or empty, it falls back to a LogFiles folder under HKLM USER_DATA_DIR.
		/// </summary>
		public Logger( string strFileName )
		{
			// Create default values
			RegistryAccess.RegistryValues regValues = new RegistryAccess.RegistryValues();
			string strRootRegPath = EvteFen.ProductInfo.AssemblyDetails.BaseRegistryKey;
			string strLoggerKey = strRootRegPath + "\\Logger";
			string strLogFolder = regValues.GetCurrentUserValue( strLoggerKey, "LOGFILES_DIR" );

			if ( string.IsNullOrEmpty(strLogFolder) )
			{
				strLogFolder = Path.Combine(
					regValues.GetLocalMachineValue("USER_DATA_DIR"),
					"LogFiles");
			}
			Initialise(strLogFolder, strFileName);
		}
		private void Initialise( string strFolder, string strFileName )
		{
			m_strLogFileFolder = strFolder;
			m_strLogFileName = strFileName;
			m_strLogFilePath = Path.Combine(m_strLogFileFolder, m_strLogFileName);
			// Runs during construction, so a folder that cannot be created makes the constructor
			// throw.
			if (!Directory.Exists(m_strLogFileFolder))
			{
				Directory.CreateDirectory(m_strLogFileFolder);
			}
		}
		public void PutLog( string strMessage )
		{
			// Passing the message as an argument to "{0}" stops any braces inside it from being
			// read as format items.
			PutLog( LoggerOptions.NONE, "{0}", strMessage );
		}
		public void PutLog( string strFmt, params object[] arrArgs )
		{
			PutLog( LoggerOptions.EL_INFO, strFmt, arrArgs );
		}
		public void PutLog( LoggerOptions enOptions, string strFmt, params object[] arrArgs )
		{
			char cErrorChar;
			// This runs outside any try block, so a format string that needs more arguments than
			// were supplied throws to the caller.
			string strText = string.Format( strFmt, arrArgs );

			if ( 0 == (enOptions & LoggerOptions.NO_TRACELOG) )
			{
				System.Diagnostics.Trace.WriteLine( strText );
			}

			if ( 0 == (enOptions & LoggerOptions.NO_TEXTLOG) )
			{
				if ( strText.Length > 0 && (0 == (enOptions & LoggerOptions.NO_PREFIX)) )
				{	
					// Generate prefix and append text
					string strDate, strThreadId;

					if ( 0 != (enOptions & LoggerOptions.NO_DATE_TIME) )
					{
						// Twenty spaces, the same width as a formatted date such as "05-Mar-2020
						// 14:07:09", so columns stay aligned.
						strDate = "                    ";
					}
					else
					{
						DateTime now = DateTime.Now;
						strDate = now.ToString( "dd-MMM-yyyy HH\\:mm\\:ss" );
					}

					// Calculate prefix
					if ( 0 != (enOptions & LoggerOptions.EL_FATAL) )
					{
						cErrorChar = 'F';
					}
					else if ( 0 != (enOptions & LoggerOptions.EL_ERROR) )
					{
						cErrorChar = 'E';
					}
					else if ( 0 != (enOptions & LoggerOptions.EL_WARN) )
					{
						cErrorChar = 'W';
					}
					else
					{
						cErrorChar = 'I';
					}
					strThreadId = string.Empty;
					if( (enOptions & LoggerOptions.EL_THREADID) == LoggerOptions.EL_THREADID )
						strThreadId = string.Format( "[TID {0,2}] ", Thread.CurrentThread.ManagedThreadId );
					if( 0 == (enOptions & LoggerOptions.EL_STRIPNEWLINE) )
					{
						// Indents continuation lines past the prefix. The 4 covers ">", the level
						// letter, ":" and a space. With a date and no thread id, that gives 20 + 4
						// = 24 spaces.
						strText = strText.Replace( "\n", "\n" + new string(' ', strThreadId.Length + strDate.Length + 4) );
					}
					else
					{
						strText = strText.Replace( "\n", " " );
					}
					WriteLog( string.Format("{0}>{1}: {2}{3}", 
						strDate, 
						cErrorChar, 
						strThreadId,
						strText) );
				}
				else
				{
					WriteLog( strText );
				}
			}
		}
		public void TraceLog(string strFmt, params object[] arrArgs )
		{
			PutLog(LoggerOptions.NO_TEXTLOG | LoggerOptions.NO_EVENTLOG, strFmt, arrArgs);
		}

		#region private methods
		/// <summary>
		/// Logs text to the log file.
		/// </summary>
		/// <param name="strText">
		/// </param>
		/// <returns>
		/// True if log written, false otherwise
		/// </returns>
		private bool WriteLog( string strText )
		{
			lock ( _objLocker )
			{
				bool bRetVal = false;
				// Cleared on each call, so after a failed write it holds only that attempt's
				// exception text.
				m_strLastError = String.Empty;
				try
				{
					StreamWriter sw = null;

					try
					{
						FileInfo fi = new FileInfo(m_strLogFilePath);
						//
						// Check if `this' is smaller than certain size, using
						// the "minimal" property of the logger.
						//
						if (fi.Exists && fi.Length > m_nMaxFileSize)
						{
							// Keeps roughly the last m_nMinFileSize bytes. For example, a 12 MB
							// file is read from the 7 MB offset onward and rewritten at about 5 MB
							// before the new line is added.
							long nCurPos = fi.Length - m_nMinFileSize;

							// Skip to next "minimal" size
							StreamReader sr = fi.OpenText();
							sr.BaseStream.Seek(nCurPos, SeekOrigin.Begin);
							// Next line might be truncated so skip it
							sr.ReadLine();

							string strContent = sr.ReadToEnd();
							sr.Close();

							// Rewrite log archieve
							sw = new StreamWriter(m_strLogFilePath, false, System.Text.Encoding.UTF8);

							sw.Write(strContent);
						}
						else
						{
							// Set the Stream Writer to Append text, using UTF-8 encoding
							sw = fi.AppendText();
						}
						sw.WriteLine(strText);

						// Set only after the line has been written; any exception leaves the
						// result false.
						bRetVal = true;
					}
					catch ( Exception ex )
					{
						m_strLastError = ex.ToString();
						bRetVal = false;
					}
					finally
					{
						// Ensure file is closed
						if (sw != null)	sw.Close();
					}
				}
				catch ( Exception ex )
				{
					m_strLastError = ex.ToString();
					bRetVal = false;
				}
				return bRetVal;
			}
		}
		#endregion
	}
}
