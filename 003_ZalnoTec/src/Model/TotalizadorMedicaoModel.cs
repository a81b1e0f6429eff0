/*
 * One computed totalizer result: the definition's code, through which other totalizers find it,
 * its name, and its value rounded to two decimals by the calculator.
 */
namespace ZalnoTec.Model
{
    public class TotalizadorMedicaoModel
    {
        public int cdItemMedTotalizador { get; set; }
        public string nomeTotalizador { get; set; }
        public double valor { get; set; }

        public TotalizadorMedicaoModel(int cdItemMedTotalizador, string nomeTotalizador, double valor)
        {
            this.cdItemMedTotalizador = cdItemMedTotalizador;
            this.nomeTotalizador = nomeTotalizador;
            this.valor = valor;
        }
    }
}
