/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace ZalnoTec
{
    public class Cabecalho
    {
        public Cabecalho()
        {
        }
    }
}
