/*
 * Contract pairing text encryption with the matching decryption of encrypted text.
 */
namespace ZalnoTec.Dependencias
{
	public interface ICriptografia
	{
		string Criptografa(string texto);

		string Descriptografa(string textoCriptografado);
	}
}
