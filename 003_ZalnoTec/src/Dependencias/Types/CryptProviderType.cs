/*
 * Lists four symmetric cipher choices: Rijndael, RC2, DES and TripleDES.
 */
namespace ZalnoTec.Dependencias.Types
{
	public enum CryptProviderType
	{
		Rijndael,
		RC2,
		DES,
		TripleDES
	}
}
