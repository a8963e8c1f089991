/*
 * Round-trips a password through `Encryption` and checks that altered or empty input fails to
 * decrypt.
 */
using System.Linq;
using System.Text;

using AirFASE.RegistryAccess;

using Xunit;

namespace RegistryAccess.Tests
{
	public class EncryptionTests
	{
		[Fact]
		public void APasswordIsEncryptedAndDecrypted()
		{
			byte[] arrEncrypted = Encryption.EncryptString("Pa55word!");
			string strDecrypted;

			// The bytes after the first must differ from the plain ASCII text.
			Assert.NotEqual(Encoding.ASCII.GetBytes("Pa55word!"), arrEncrypted.Skip(1).ToArray());
			Assert.True(Encryption.DecryptString(arrEncrypted, out strDecrypted));
			Assert.Equal("Pa55word!", strDecrypted);
		}

		[Fact]
		public void AChangedOrEmptyArrayFailsToDecrypt()
		{
			byte[] arrEncrypted = Encryption.EncryptString("Pa55word!");
			// Changing a single byte must make decryption fail. An empty array fails too and
			// leaves a null string.
			arrEncrypted[3]++;
			string strDecrypted;

			Assert.False(Encryption.DecryptString(arrEncrypted, out strDecrypted));
			Assert.False(Encryption.DecryptString(new byte[0], out strDecrypted));
			Assert.Null(strDecrypted);
		}
	}
}
