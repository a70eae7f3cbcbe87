/*
 * Direction of zip cipher work: encrypt or decrypt.
 */
namespace Ionic.Zip
{
	internal enum CryptoMode
	{
		Encrypt,
		Decrypt
	}
}
