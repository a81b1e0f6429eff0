/*
 * Gives the row shape for the grouped results list. Query results fill its stored columns, and
 * computed properties turn them into display text and colour. ZalnoTecDatabase.CreateDatabase
 * creates its table after all the other models. The labels read
 * App.Respondendo.MEDICAO.FLAG_CUBAGEM, which must be set. When it is "S" they name the section
 * (NUM_SECAO); otherwise they name the stem (NUM_FUSTE). SINGLE_TREE and GRUPO_EXIBICAO run SQL
 * through App.Database each time they are read, so a bound list queries once or more per row.
 */
using System;
using System.Linq;
using ZalnoTec.BO;

namespace ZalnoTec.Model
{
    public class SPP_RESULTADOS_LIST_GROUP : DratevikModel
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Mirrors Id under the result name. The Ignore attribute keeps it out of the table.
        /// </summary>
        [SQLite.Ignore]
        public int CD_RESULTADO { get { return Id; } }

        public int CD_MEDICAO { get; set; }
        public int CD_ITENS_MEDICAO { get; set; }
        public int CD_MEDICAO_PLANTIO { get; set; }
        public int CD_MEDICAO_PARCELA { get; set; }
        public int CD_PLANTIO { get; set; }
        public string ID_REGIAO { get; set; }
        public string ID_PROJETO { get; set; }
        public string CD_TALHAO { get; set; }
        public int CD_PARCELA { get; set; }
        public double CORD_X { get; set; }
        public double CORD_Y { get; set; }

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
        public string FLAG_ENVIADO { get; set; }

        public string ManagementUnit { get; set; }

        public string DCR_OBSERVACAO { get; set; }
        public int CD_OCORRENCIA { get; set; }

        public double QTD_TEMPO_COLETA { get; set; }

        public string NOMEITEMMEDICAO { get; set; }

        public int DOMINANTE { get; set; }

        /// <summary>
        /// When FLAG_CUBAGEM is "S", the stored item name is used as is. Otherwise ResultadosPageBO
        /// builds the text from this whole row.
        /// </summary>
        public string NOMEITEMMEDICAO_TABULADO
        {
            get
            {
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                    return NOMEITEMMEDICAO;
                else
                {
                    ResultadosPageBO resultadosPageBO = new ResultadosPageBO();
                    return resultadosPageBO.ResultadosVariaisLinFilArvFus(this);
                }
            }
        }

        /// <summary>
        /// For example, NUM_FILA 3, NUM_ARVORE 7 and NUM_FUSTE 1 give rowR + "3" + t + "7" + stem +
        /// "1". A null number adds no text.
        /// </summary>
        public string GRUPO
        {
            get
            {
                if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                {
                    return ZalnoTec.Resx.AppResources.rowR + NUM_FILA + ZalnoTec.Resx.AppResources.t + NUM_ARVORE + ZalnoTec.Resx.AppResources.f + NUM_SECAO;
                }
                else
                    return ZalnoTec.Resx.AppResources.rowR + NUM_FILA + ZalnoTec.Resx.AppResources.t + NUM_ARVORE + ZalnoTec.Resx.AppResources.stem + NUM_FUSTE;
            }
        }

        /// <summary>
        /// When the row is not a single tree, this gives the same text as GRUPO. For a single tree,
        /// the plot number from the newest SPP_MEDICOES_PARCELAS row replaces the row and tree
        /// part, and the text is empty if no such row exists. Reading this runs two queries: one
        /// for SINGLE_TREE and one for the plot.
        /// </summary>
        public string GRUPO_EXIBICAO
        {
            get
            {
                if (SINGLE_TREE == false)
                {
                    if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                        return ZalnoTec.Resx.AppResources.rowR + NUM_FILA + ZalnoTec.Resx.AppResources.t + NUM_ARVORE + ZalnoTec.Resx.AppResources.f + NUM_SECAO;
                    else
                        return ZalnoTec.Resx.AppResources.rowR + NUM_FILA + ZalnoTec.Resx.AppResources.t + NUM_ARVORE + ZalnoTec.Resx.AppResources.stem + NUM_FUSTE;
                }
                else
                {
                    var medicaoParcela = this.getSppMedicoesParcela(CD_PARCELA);
                    if (medicaoParcela != null)
                    {
                        if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
                            return medicaoParcela.NRO_PARCELA + "-" + ZalnoTec.Resx.AppResources.f + NUM_SECAO;
                        else
                            return medicaoParcela.NRO_PARCELA + "-" + ZalnoTec.Resx.AppResources.stem + NUM_FUSTE;
                    }
                    else
                        return string.Empty;
                }
            }
        }

        public string validado { get; set; }


        /// <summary>
        /// DOMINANTE equal to 1 gives "#ff8080"; any other value gives "#000000".
        /// </summary>
        public string corListagem
        {
            get
            {
                if (DOMINANTE == 1)
                {
                    return "#ff8080";
                }
                else
                {
                    return "#000000";
                }
            }
        }

        /// <summary>
        /// True only when an SPP_EXPERIMENTO_PARCELA row exists for CD_PARCELA and its
        /// FLAG_SINGLE_TREE is "S". Equals is called on the flag, so a found row must have a
        /// non-null flag.
        /// </summary>
        public bool SINGLE_TREE
        {
            get
            {
                var experiment = this.getExperimentoParcela(CD_PARCELA);
                return (experiment != null && experiment.FLAG_SINGLE_TREE.Equals("S") ? true : false);
            }
        }

        /// <summary>
        /// Returns the SPP_MEDICOES_PARCELAS row with the highest CD_MEDICAO_PARCELA for the plot,
        /// or null when there is none or the query throws. The error message goes to the console.
        /// </summary>
        private SPP_MEDICOES_PARCELAS getSppMedicoesParcela(int cdParcela)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_MEDICOES_PARCELAS a
                            WHERE 
                                a.CD_PARCELA={0}
                            ORDER BY
                                a.CD_MEDICAO_PARCELA DESC
                            LIMIT 1";
                // The int is placed into the text directly. For example, 15 gives
                // "a.CD_PARCELA=15".
                query = string.Format(query, cdParcela);

                return App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(query).FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Works like getSppMedicoesParcela, but on SPP_EXPERIMENTO_PARCELA. It also orders by
        /// CD_MEDICAO_PARCELA, so a failing query yields null here too.
        /// </summary>
        private SPP_EXPERIMENTO_PARCELA getExperimentoParcela(int cdParcela)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_EXPERIMENTO_PARCELA a
                            WHERE 
                                a.CD_PARCELA={0}
                            ORDER BY
                                a.CD_MEDICAO_PARCELA DESC
                            LIMIT 1";
                query = string.Format(query, cdParcela);

                return App.Database.ExecuteEscalar<SPP_EXPERIMENTO_PARCELA>(query).FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }
    }
}
