using System;
using System.Text;

namespace AirFASE.RegistryAccess
{
	/// <summary>
	/// Provides a basic encryption / decryption system to obfuscate the
	/// user details stored in the User Database.
	/// </summary>
	public class Encryption
	{
		#region Private member variables
		private static string password = "ENCRYPTION_PASSWORD_PLACEHOLDER";

		private static UInt32[] bm = {	0x00, 0x00, 0x00, 0x00 };
		#endregion

		#region Private static methods
		/// <summary>
		/// Calculated a number to add to the byte indexes of
		/// the encrypted data string.
		/// </summary>
		/// <param name="nIdx">Index of the charcter to be encrpted/decrypted</param>
		/// <returns>number to add to the byte of the encrypted/decrypted data</returns>
		static private UInt32 Alea( int nIdx )
		{
			return bm[nIdx % bm.Length] & 0xFF;
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// Takes a string and encrypts it with a simple password encryption.  Each
		/// array character is combined with a character from the password string and
		/// a number taken from the bm array.
		/// </summary>
		/// <param name="inStr">String that is to be encrpted</param>
		/// <returns>Encrypted string as a byte array</returns>
		static public byte[] EncryptString( string inStr )
		{
			int nArraySize = inStr.Length;
			// The output is one byte longer than the input. Byte 0 holds the checksum, and byte
			// i+1 holds character i.
			int nOutStrSize = nArraySize + 1;
			int nPasswordLength = password.Length;
			byte[] pbyOutStr = new byte[nOutStrSize];

			byte byChecksum = 0;
			// Sum of the low bytes of all characters, wrapping modulo 256.
			for ( int idx = 0; idx < nArraySize; idx++ )
				byChecksum += (byte)inStr[idx];

			// Alea(10) uses bm[10 % 4], i.e. bm[2]. DecryptString must use the same index.
			pbyOutStr[0] = (byte)(byChecksum + Alea( 10 ));

			for ( int idx = 0; idx < nArraySize; idx++ )
			{
				UInt32 inChar = inStr[idx];
				UInt32 outChar = inChar + password[idx % nPasswordLength]
					+ Alea( idx ) + byChecksum;

				// Only the low 8 bits of each result are kept, so characters above 255 do not
				// round-trip through DecryptString.
				pbyOutStr[idx + 1] = (byte)(outChar & 0xFF);
			}
			return pbyOutStr;
		}
		static public bool DecryptString( byte[] inStr, out string outStr )
		{
			StringBuilder workStr = new StringBuilder();
			int nInStrSize = inStr.Length;
			int nArraySize = nInStrSize - 1;
			int nPasswordLength = password.Length;
			byte byChecksumA;
			byte byChecksumB = 0;

			// An empty array gives null and false. A one-byte array decrypts to an empty string.
			if ( nInStrSize == 0 )
			{
				outStr = null;
				return false;
			}

			byChecksumA = (byte)(inStr[0] - Alea( 10 ));

			for ( int idx = 0; idx < nArraySize; idx++ )
			{
				UInt32 inChar = inStr[idx + 1];
				UInt32 outChar = inChar - password[idx % nPasswordLength]
					- Alea( idx ) - byChecksumA;

				byte byteOutChar = (byte)(outChar & 0xFF);
				workStr.Append( (char)byteOutChar );
				byChecksumB += byteOutChar;
			}

			outStr = workStr.ToString();
			// True only when the recomputed checksum matches byte 0. outStr is set either way.
			return (byChecksumA == byChecksumB);

		}
		#endregion
	}
}
