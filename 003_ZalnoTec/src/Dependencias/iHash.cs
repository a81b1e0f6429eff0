/*
 * Contract with one method that turns a string into a hash string.
 */
namespace ZalnoTec.Dependencias
{
    public interface iHash
    {
        string generateMD5(string pass);
    }
}
