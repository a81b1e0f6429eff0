/*
 * Maps a stored result row: the measurement, plot and tree position, the item with its number or
 * text value, the user and date, sent and finished markers, and start and end time strings.
 * Display properties format the value, build a sort number and a group label from the position
 * numbers, and pick a list color from validado. ORDEM and GRUPO read FLAG_CUBAGEM from
 * App.Respondendo.MEDICAO, so that object must be set before they are read. STATUS_APONTAMENTO
 * supplies two integer codes. SPP_RESULTADO_ANTERIOR_GC is a separate row type keyed on seven
 * fields.
 */
using System;
using SQLite;
using ZalnoTec.Resx;

namespace ZalnoTec.Model
{
    public class SPP_RESULTADOS2 : DratevikModel
    {
        /// <summary>
        /// SQLite assigns this auto-increment key on insert; CD_RESULTADO is a read-only alias of
        /// it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore]
        public int CD_RESULTADO
        {
            get
            {
                return Id;
            }
        }

        public int CD_MEDICAO { get; set; }
        public int CD_ITENS_MEDICAO { get; set; }
        public int CD_MEDICAO_PLANTIO { get; set; }
        public int CD_MEDICAO_PARCELA { get; set; }
        public int CD_PLANTIO { get; set; }
        public string ID_REGIAO { get; set; }
        public string ID_PROJETO { get; set; }
        public string CD_TALHAO { get; set; }
        public int CD_PARCELA { get; set; }
        public string CORD_X { get; set; }
        public string CORD_Y { get; set; }
        public int? NUM_FILA { get; set; }
        public int? NUM_ARVORE { get; set; }
        public int? NUM_FUSTE { get; set; }
        public int? NUM_SECAO { get; set; }
        public string FLAG_ORIGEM_ITEM_MEDICAO { get; set; }
        public int CD_CHAVE { get; set; }
        
        public double VLR_VARIAVEL { get; set; }
        
        public int CD_GRUPO_ATRIBUTO { get; set; }
        public int CD_USUARIO { get; set; }
        public string NRO_PARCELA { get; set; }
        public DateTime DATA_MEDICAO { get; set; }
        public string TXT_VARIAVEL { get; set; }
        public int CD_NIVEL { get; set; }
        public int CD_OPERACAO { get; set; }
        public string ENVIADO { get; set; }
        public int CD_OBJETIVO_MEDICAO { get; set; }
        public int CD_TAMANHO_PARCELA { get; set; }
        /// <summary>
        /// The plot list's ICONE treats "S" here as sent and shows blue for it.
        /// </summary>
        public string FLAG_ENVIADO { get; set; }
        public string ManagementUnit { get; set; }
        public string DCR_OBSERVACAO { get; set; }
        public int CD_OCORRENCIA { get; set; }
        public double QTD_TEMPO_COLETA { get; set; }
        public int CD_FORNECEDOR { get; set; }
        public int CD_UNIDADE_GESTAO { get; set; }
        public string nomeChave { get; set; }
        public int CD_MOTIVO_ANULACAO { get; set; }

        public int FINALIZADO { get; set; }

        public string NOMEITEMMEDICAO
        {
            get
            {
                return this.nomeChave;
            }
        }

        /// <summary>
        /// For item origin "V", a nonzero number is shown, and otherwise the text. Other origins
        /// always show the number. Two spaces are appended in every case. Origin "V" with value 0
        /// and text "abc" gives "abc  ", and a null text is caught and gives only the two spaces.
        /// </summary>
        public string nome_variavel
        {
            get
            {

                            string a = "";
                            try
                            {
                                if (this.FLAG_ORIGEM_ITEM_MEDICAO == "V")
                                {
                                    if (this.VLR_VARIAVEL != 0)
                                    {
                                        a = this.VLR_VARIAVEL.ToString();
                                    }
                                    else
                                    {
                                        a = this.TXT_VARIAVEL.ToString();
                                    }
                                }
                                else
                                {
                                    a = this.VLR_VARIAVEL.ToString();
                                }
                            }
                            catch (Exception)
                            {
                                a = "";
                            }
                            return a += "  ";
            }
        }

        public int posicaocoluna { get; set; }

        /// <summary>
        /// Builds a sort key by concatenating the numbers as text and parsing the result. Cubing
        /// uses row, tree and section; otherwise row, tree and stem are used. Row 1, tree 12 and
        /// stem 3 give "1123", which is 1123. A null number adds nothing, so row 2, a null tree and
        /// stem 1 give 21. Cubing applies only when FLAG_CUBAGEM is exactly "S".
        /// </summary>
        public int ORDEM
        {
            get
            {
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                {
                    return Convert.ToInt32("" + this.NUM_FILA + this.NUM_ARVORE + this.NUM_SECAO + "");
                }
                else
                {
                    return Convert.ToInt32("" + this.NUM_FILA + this.NUM_ARVORE + this.NUM_FUSTE + "");
                }
            }
        }

        /// <summary>
        /// Applies the same cubing test as ORDEM and labels the position with the localized row and
        /// tree prefixes, then a section or stem prefix.
        /// </summary>
        public string GRUPO
        {
            get
            {
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                {
                    return AppResources.rowR + this.NUM_FILA + AppResources.t + this.NUM_ARVORE + AppResources.f + this.NUM_SECAO;
                }
                else
                {
                    return AppResources.rowR + this.NUM_FILA + AppResources.t + this.NUM_ARVORE + AppResources.stem + this.NUM_FUSTE;
                }
            }
        }

        [Ignore]
        public string nome_atributo { get; set; }

        public string validado { get; set; }
        /// <summary>
        /// "N" gives the light red "#ff8080"; any other value, null included, gives black.
        /// </summary>
        public string corListagem
        {
            get
            {
                if (validado == "N")
                {
                    return "#ff8080";
                }
                else
                {
                    return "#000000";
                }
            }
        }

        public string DATA_HORA_INICIO { get; set; }
        public string DATA_HORA_FIM { get; set; }
    }


    /// <summary>
    /// Fixed integer codes: naoFinalizado is 0 and finalizado is 1.
    /// </summary>
    public class STATUS_APONTAMENTO
    {

        public static int naoFinalizado
        {
            get
            {
                return 0;
            }
        }

        public static int finalizado
        {
            get
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Separate row type that does not derive from DratevikModel; seven fields carry PrimaryKey,
    /// alongside a class-group attribute code, a validation code and an audit flag.
    /// </summary>
    public class SPP_RESULTADO_ANTERIOR_GC
    {
        [PrimaryKey]
        public int CD_MEDICAO { get; set; }
        [PrimaryKey]
        public int CD_MEDICAO_PLANTIO { get; set; }
        [PrimaryKey]
        public int CD_PARCELA { get; set; }
        [PrimaryKey]
        public int NUM_FILA { get; set; }
        [PrimaryKey]
        public int NUM_ARVORE { get; set; }
        [PrimaryKey]
        public int NUM_FUSTE { get; set; }
        [PrimaryKey]
        public int CD_ITENS_MEDICAO { get; set; }

        public int CD_CLASSE_GRUPO_ATRIB { get; set; }
        public int CD_VALIDACAO { get; set; }
        public string FLAG_EXCLUSIVO_AUDITORIA { get; set; }
    }
}
