/*
 * Plain data holder with one public settable property per hub column and no behaviour of its own.
 */
using System;

namespace ZalnoTec
{
    /// <summary>
    /// Result row of a plot measurement as sent to the hub, built from SPP_RESULTADOS2. The
    /// property names are the hub's column names.
    /// </summary>
    public class ResultadoXML
    {
        public string DEVICE_NAME { get; set; }
        public string DEVICE_SERIAL { get; set; }
        public string NOME_DISPOSITIVO { get; set; }
        public string CD_FORNECEDOR { get; set; }
        /// <summary>
        /// The integer codes are not nullable, so a code that was never set reads as 0 rather than
        /// null.
        /// </summary>
        public int CD_UNIDADE_GESTAO { get; set; }
        public string ManagementUnit { get; set; }
        public int CD_CHAVE { get; set; }
        public int CD_MEDICAO_PARCELA { get; set; }
        public int CD_MEDICAO { get; set; }
        public int CD_MEDICAO_PLANTIO { get; set; }
        public int CD_PARCELA { get; set; }
        public int CD_PLANTIO { get; set; }
        public string ID_REGIAO { get; set; }
        public string ID_PROJETO { get; set; }
        public string CD_TALHAO { get; set; }
        public string NRO_PARCELA { get; set; }
        /// <summary>
        /// The coordinates are stored as text, not numbers, so this class does no culture-dependent
        /// number formatting.
        /// </summary>
        public string COORD_X { get; set; }
        public string COORD_Y { get; set; }
        /// <summary>
        /// DATA_MEDICAO is a DateTime, while DATA_HORA_INICIO and DATA_HORA_FIM are strings whose
        /// format is whatever the code filling them writes.
        /// </summary>
        public DateTime DATA_MEDICAO { get; set; }
        public int CD_NIVEL { get; set; }
        public int NUM_FILA { get; set; }
        public int NUM_ARVORE { get; set; }
        public int NUM_FUSTE { get; set; }
        public int NUM_SECAO { get; set; }
        public int CD_OBJETIVO_MEDICAO { get; set; }
        public string FLAG_ORIGEM_ITEM_MEDICAO { get; set; }
        public double VLR_VARIAVEL { get; set; }
        public string TXT_VARIAVEL { get; set; }
        public int CD_GRUPO_ATRIBUTO { get; set; }
        public int CD_USUARIO { get; set; }
        public int CD_OPERACAO { get; set; }
        public double VLR_TEMPO_COLETA { get; set; }
        public int NUM_TAMANHO_PARCELA { get; set; }
        public int CD_TAMANHO_PARCELA { get; set; }
        public int CD_MOTIVO_ANULACAO { get; set; }
        public string DATA_HORA_INICIO { get; set; }
        public string DATA_HORA_FIM { get; set; }
        public string REF_BOLETIM_SILV_DISPOSITIVO { get; set; }
        public string DCR_OBSERVACAO { get; set; }
    }
}
