/*
 * Maps a measurement objective row together with the settings of one measurement item: process,
 * level, key, unit, flags and default value. NIVEL turns level code 5 into 0, and the
 * FLAG_FOTO_OBRIGATORIA setter stores blank input as "S". The small classes after it hold the
 * letter codes these flags are compared with. A FLAG_TIPO_COORDENADA of "M" is what switches plot
 * coordinates to sexagesimal display.
 */
using SQLite;

namespace ZalnoTec.Model
{
    public class SPP_OBJETIVOS_MEDICAO : DratevikModel
    {
        public int CD_OBJETIVO_MEDICAO { get; set; }

        //processo
        public int CD_PROCESSO { get; set; }
        public string PROCESSO { get; set; }
        public string DCR_OBJETIVO_MEDICAO { get; set; }
        public string ABREV_OBJETIVO_MEDICAO { get; set; }

        //itens de medição
        public int CD_ITENS_MEDICAO { get; set; }
        public int NUM_ITEM_MEDICAO_SEQ { get; set; }
        public int CD_NIVEL { get; set; }
        public string DCR_NIVEL { get; set; }
        public string FLAG_ORIGEM_ITEM_MEDICAO { get; set; }
        public string FLAG_NATUREZA { get; set; }
        public int CD_CHAVE { get; set; }
        public string NOM_CHAVE { get; set; }
        public string UNIDADE_MEDIDA { get; set; }
        public string FLAG_ALTURA { get; set; }
        public string FLAG_DOMINANTE { get; set; }
        public string FLAG_CUB_SEC_ALT { get; set; }
        public string FLAG_CUB_ALT_TOTAL { get; set; }
        public string FLAG_CUB_SEC_DI { get; set; }
        public decimal VLR_PADRAO { get; set; }
        public string FLAG_READ_ONLY { get; set; }
        public string DCR_CHAVE { get; set; }
        public string FLAG_EXCLUSIVO_AUDITORIA { get; set; }
        public int POS_COLUMN { get; set; }
        /// <summary>
        /// Returns CD_NIVEL unchanged except that 5 becomes 0, so 3 gives 3 and 5 gives 0.
        /// </summary>
        public int NIVEL
        {
            get
            {
                if (this.CD_NIVEL != 5)
                {
                    return this.CD_NIVEL;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Compared against FLAG_TIPO_COORDENADA_VALUES, where "M" is minutos and "G" is
        /// geodesicoDecimal; plot rows convert coordinates only for "M".
        /// </summary>
        public string FLAG_TIPO_COORDENADA { get; set; }

        private string _flag_foto_obrigatoria;
        public string FLAG_FOTO_OBRIGATORIA
        {
            get
            {
                return this._flag_foto_obrigatoria;
            } set
            {
                // Null, empty or whitespace-only input is stored as "S", so a missing value reads
                // as SIM. The field stays null only until the setter first runs.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this._flag_foto_obrigatoria = FLAG_FOTO_OBRIGATORIA_VALUES.SIM;
                    return;
                }

                this._flag_foto_obrigatoria = value;
            }
        }

    }

    public class FLAG_TIPO_COORDENADA_VALUES
    {
        public static string geodesicoDecimal
        {
            get
            {
                return "G";
            }
        }

        public static string minutos
        {
            get
            {
                return "M";
            }
        }

    }
    /// <summary>
    /// Letter codes for FLAG_NATUREZA: botoes is "B" and numerico is "N".
    /// </summary>
    public class FLAG_NATUREZA_VALUES
    {
        public static string botoes { get { return "B"; } }
        public static string numerico { get { return "N"; } }
    }
    /// <summary>
    /// Letter codes for FLAG_ORIGEM_ITEM_MEDICAO; result rows check for the same "V" when choosing
    /// between a numeric and a text value.
    /// </summary>
    public class FLAG_ORIGEM_ITEM_MEDICAO_VALUES
    {
        public static string variavel { get { return "V"; } }
        public static string grupoColeta { get { return "G"; } }
    }
    public class FLAG_FOTO_OBRIGATORIA_VALUES
    {
        public static string SIM
        {
            get
            {
                return "S";
            }
        }

        public static string NAO
        {
            get
            {
                return "N";
            }
        }

    }
}
