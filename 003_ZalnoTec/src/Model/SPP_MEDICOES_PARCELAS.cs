/*
 * Maps one plot row of a measurement in the local SQLite store and supplies the text, colors and
 * icons that a plot list binds to. Several display properties run a fresh query through
 * App.Database on each read. These cover the parent measurement, its objective for the coordinate
 * format, the experiment plot and its treatment variables, and the stored results. Only the
 * experiment-plot row is cached, in a private field. NovaMedicaoParcela clones a plot into a new
 * one marked for addition and takes its key from LAST_CD. The action flag, which turns empty input
 * into inventory, drives the removed state and the list icon, and FLAG_ACAO_PARCELA_VALUES holds
 * its letter codes.
 */
using System;
using SQLite;
using ZalnoTec.Class;
using System.Collections.Generic;
using System.Linq;
using ZalnoTec.Resx;
using Xamarin.Forms;

namespace ZalnoTec.Model
{
    public class SPP_MEDICOES_PARCELAS : DratevikModel
    {
        /// <summary>
        /// Cache for the experiment plot matched by CD_PARCELA. getSppExpParcelaByCDParcela fills
        /// it on the first successful lookup, and NRO_PARCELA_PESQUISA, TRATAMENTO, SINGLE_TREE,
        /// SEQ, BLOCO and VERIFICA_PESQUISA then reuse it.
        /// </summary>
        private SPP_EXPERIMENTO_PARCELA sppExpParcela;
        /// <summary>
        /// Backing field for FLAG_ACAO_PARCELA; it stays null until the setter first runs, and
        /// isParcelaRemovida reads it directly.
        /// </summary>
        private string _flag_acao_parcela;

        /// <summary>
        /// Ignore keeps Id out of the SQLite columns, so the random Id set in NovaMedicaoParcela
        /// lives only in memory; CD_PARCELA receives a copy of it and is stored.
        /// </summary>
        [Ignore]
        public int Id { get; set; }
        /// <summary>
        /// Stored primary key; new plots get it from LAST_CD.
        /// </summary>
        [PrimaryKey]
        public int CD_MEDICAO_PARCELA { get; set; }
        [Ignore]
        public int CD_UNIDADE_GESTAO { get; set; }
        [Ignore]
        public int CD_FORNECEDOR { get; set; }
        public int CD_MEDICAO { get; set; }
        public int CD_MEDICAO_PLANTIO { get; set; }
        public int CD_PARCELA { get; set; }
        public string NRO_PARCELA { get; set; }
        public string COORD_X { get; set; }
        public string COORD_Y { get; set; }
        public string NOM_TIPO_PARCELA { get; set; }
        public int CD_FORMA_PARCELA { get; set; }
        public string NOM_FORMA_PARCELA { get; set; }
        public string FLAG_TIPO_TAMANHO { get; set; }
        public int CD_TAMANHO_PARCELA { get; set; }
        public decimal AREA_PARCELA { get; set; }
        public double QTD_TEMPO_COLETA { get; set; }
        public string FLAG_FINALIZADO { get; set; }
        public string FLAG_REMEDICAO { get; set; }


        [Ignore]
        public bool selecionada { get; set; }

        [Ignore]
        public string NOME_BLOCO { get; set; }

        [Ignore]
        public string NOME_TRATAMENTO { get; set; }

        public string FLAG_ACAO_PARCELA
        {
            get
            {
                return _flag_acao_parcela;
            }
            set
            {
                // Null or empty input is stored as "I" (inventory), so a row loaded with no value
                // reads as inventory rather than as no action.
                if (string.IsNullOrEmpty(value))
                {
                    _flag_acao_parcela = FLAG_ACAO_PARCELA_VALUES.inventario;
                    return;
                }
                _flag_acao_parcela = value;
            }
        }

        public string DCR_RAZAO { get; set; }

        /// <summary>
        /// Every parse failure is caught and gives 0, whether the text is null, non-numeric or
        /// beyond Int32. So "12" gives 12 and "12A" gives 0.
        /// </summary>
        [Ignore]
        public int NRO_PARCELA_INT
        {
            get
            {
                try
                {
                    return Int32.Parse(NRO_PARCELA);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns one more than the largest CD_MEDICAO_PARCELA in the whole table, because the
        /// query has no WHERE clause. With a highest code of 41 it returns 42, and with no rows it
        /// returns 1.
        /// </summary>
        public int LAST_CD()
        {
            var sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES_PARCELAS A 
                            ORDER BY 
                                A.CD_MEDICAO_PARCELA desc 
                            LIMIT 1";
            sql = String.Format(sql, CD_MEDICAO);

            var SPP_MEDICOES_PARCELAS = App.Database.
                ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).FirstOrDefault();

            if (DratevikExtend.isEmptyOrNull(SPP_MEDICOES_PARCELAS))
            {
                return 1;
            }
            else
            {
                return (SPP_MEDICOES_PARCELAS.CD_MEDICAO_PARCELA + 1);
            }
        }

        /// <summary>
        /// Same table-wide max-plus-one rule over CD_MEDICAO_PLANTIO: a highest value of 7 gives 8,
        /// and an empty table gives 1.
        /// </summary>
        public int LAST_CD_PLANTIO()
        {
            var sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES_PARCELAS A 
                            ORDER BY 
                                A.CD_MEDICAO_PLANTIO desc 
                            LIMIT 1";
            sql = String.Format(sql, CD_MEDICAO);

            var SPP_MEDICOES_PARCELAS = App.Database.
                ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).FirstOrDefault();

            if (DratevikExtend.isEmptyOrNull(SPP_MEDICOES_PARCELAS))
            {
                return 1;
            }
            else
            {
                return (SPP_MEDICOES_PARCELAS.CD_MEDICAO_PLANTIO + 1);
            }
        }

        /// <summary>
        /// Same max-plus-one rule over CD_PARCELA; NovaMedicaoParcela takes CD_PARCELA from its
        /// random Id instead of from here.
        /// </summary>
        public int LAST_CD_Parcela()
        {
            var sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES_PARCELAS A 
                            ORDER BY 
                                A.CD_PARCELA desc 
                            LIMIT 1";
            sql = String.Format(sql, CD_MEDICAO);

            var SPP_MEDICOES_PARCELAS = App.Database.
                ExecuteEscalar<SPP_MEDICOES_PARCELAS>(sql).FirstOrDefault();

            if (DratevikExtend.isEmptyOrNull(SPP_MEDICOES_PARCELAS))
            {
                return 1;
            }
            else
            {
                return (SPP_MEDICOES_PARCELAS.CD_PARCELA + 1);
            }
        }


        /// <summary>
        /// First list line, "number - type" with the type in sentence case, e.g. "7 - PERMANENTE"
        /// becomes "7 - Permanente". A one-letter or null type is shown as it is.
        /// </summary>
        [Ignore]
        public string LINHA1
        {
            get
            {
                var tipoParcela = string.Empty;
                if (NOM_TIPO_PARCELA?.Length > 1)
                {
                    tipoParcela = Char.ToUpper(NOM_TIPO_PARCELA[0]) + NOM_TIPO_PARCELA.ToLower().Substring(1);
                }
                else
                {
                    tipoParcela = NOM_TIPO_PARCELA;
                }

                return NRO_PARCELA + " - " + tipoParcela;
            }
        }


        /// <summary>
        /// Looks up the parent measurement by CD_MEDICAO on every read and joins its LINHATALHAO
        /// and OBJETIVO with a space. It returns null when no measurement row is found.
        /// </summary>
        [Ignore]
        public string LINHAtalhao
        {
            get
            {
                var sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES A 
                            WHERE 
                                A.CD_MEDICAO = {0}
                            LIMIT 1";
                sql = String.Format(sql, this.CD_MEDICAO);
                var Medicao = App.Database.ExecuteEscalar<SPP_MEDICOES>(sql).FirstOrDefault();


                if (!DratevikExtend.isEmptyOrNull(Medicao))
                {
                    return Medicao.LINHATALHAO + " " +  Medicao.OBJETIVO;
                }
                return null;
            }
        }

        [Ignore]
        public string linhaParcelas { get; set; }

        /// <summary>
        /// List alias that returns the same text as RemedicaoTipo.
        /// </summary>
        [Ignore]
        public string LINHA1_1
        {
            get
            {
                return RemedicaoTipo;
            }
        }

        /// <summary>
        /// Reads the current measurement from App.Respondendo, not the one named by this row's
        /// CD_MEDICAO, so App.Respondendo.MEDICAO must be set first. Any FLAG_CUBAGEM other than
        /// "N" or null yields the cubing label. Otherwise FLAG_REMEDICAO "S" yields the
        /// remeasurement label, and any other value yields installation.
        /// </summary>
        [Ignore]
        public string RemedicaoTipo
        {
            get
            {
                SPP_MEDICOES m = App.Respondendo.MEDICAO;
                if (m.FLAG_CUBAGEM == "N" || m.FLAG_CUBAGEM == null)
                {
                    if (FLAG_REMEDICAO == "S")
                    {
                        return AppResources.remeasurement;
                    }
                    else
                    {
                        return AppResources.installation;
                    }
                }
                else
                {
                    return AppResources.cubing;
                }
            }
        }

        [Ignore]
        public string LINHA2
        {
            get
            {
                return AppResources.form +": " + NOM_FORMA_PARCELA;
            }
        }

        [Ignore]
        public string LINHA2_2
        {
            get
            {
                return AppResources.area + ": " + AREA_PARCELA.ToString();
            }
        }

        /// <summary>
        /// LINHA3 and LINHA3_3 are only the X and Y labels; the values come from LINHA4 and
        /// LINHA4_4.
        /// </summary>
        [Ignore]
        public string LINHA3
        {
            get
            {
                return AppResources.coord + " X: ";
            }
        }

        public string LINHA3_3
        {
            get
            {
                return AppResources.coord + " Y: ";
            }
        }

        /// <summary>
        /// Delegates to COORD_Xstr, so each read runs the coordinate-format lookups.
        /// </summary>
        [Ignore]
        public string LINHA4
        {
            get
            {
                return this.COORD_Xstr;
            }
        }
        public string LINHA4_4
        {
            get
            {
                return this.COORD_Ystr;
            }
        }

        /// <summary>
        /// Finds the experiment plot with this CD_PARCELA and takes the one with the highest
        /// CD_MEDICAO_PARCELA when several match. The query runs only while the cache is empty. A
        /// miss is therefore retried on each call, and a hit is kept for the life of the object.
        /// </summary>
        SPP_EXPERIMENTO_PARCELA getSppExpParcelaByCDParcela()
        {
            if (DratevikExtend.isEmptyOrNull(this.sppExpParcela))
            {
                var sql = @"SELECT 
                                * 
                            FROM 
                                SPP_EXPERIMENTO_PARCELA A 
                            WHERE 
                                A.CD_PARCELA = {0}
                            ORDER BY 
                                A.CD_MEDICAO_PARCELA desc 
                            LIMIT 1";
                sql = String.Format(sql, CD_PARCELA);

                sppExpParcela = App.Database.
                    ExecuteEscalar<SPP_EXPERIMENTO_PARCELA>(sql).FirstOrDefault();
            }


            return this.sppExpParcela;
        }


        /// <summary>
        /// When no experiment plot is found, the text is "Parcela: " with nothing after it;
        /// TRATAMENTO and BLOCO follow the same pattern.
        /// </summary>
        public string NRO_PARCELA_PESQUISA
        {
            get
            {
                var sppExp = this.getSppExpParcelaByCDParcela();
                if(sppExp != null)
                {
                    return "Parcela: " + sppExp.NRO_PARCELA;
                }
                return "Parcela: " +  string.Empty;
            }
        }

        public string TRATAMENTO
        {
            get
            {
                var sppExp = this.getSppExpParcelaByCDParcela();

                if (sppExp != null)
                {
                    return "Tratamento: " + sppExp.NOME_TRATAMENTO;
                }
                return  "Tratamento: " + string.Empty;
            }
        }

        /// <summary>
        /// True only when an experiment plot exists and its FLAG_SINGLE_TREE is exactly "S".
        /// </summary>
        public bool SINGLE_TREE
        {
            get
            {
                var sppExp = this.getSppExpParcelaByCDParcela();
                if (sppExp != null && sppExp.FLAG_SINGLE_TREE.Equals("S"))
                {
                    return true;
                }
                return false;
            }
        }

        public int SEQ
        {
            get
            {
                var sppExp = this.getSppExpParcelaByCDParcela();
                if (sppExp != null)
                {
                    return sppExp.SEQ;
                }
                return 0;
            }
        }

        public string BLOCO
        {
            get
            {
                var sppExp = this.getSppExpParcelaByCDParcela();


                if (sppExp != null)
                {
                    return "Bloco: " + sppExp.NOME_BLOCO;
                }
                return "Bloco: " + string.Empty;
            }
        }

        /// <summary>
        /// True whenever the cached experiment-plot lookup finds a row.
        /// </summary>
        public bool VERIFICA_PESQUISA
        {
            get
            {
                return getSppExpParcelaByCDParcela() != null;
            }
        }

        /// <summary>
        /// Alternates row shading by the parity of the plot number: "7" gives white and "8" gives
        /// light green. Negative odd numbers also count as odd, because their remainder is -1
        /// rather than 0.
        /// </summary>
        public Color BACKGROUNDCOLOR
        {
            get
            {
                var impar = int.Parse(this.NRO_PARCELA) % 2 != 0;
                if (impar)
                {
                    return Color.FromHex("#ffffff");
                }
                else
                {
                    return Color.FromHex("#e6ffe6");
                }
            }
        }

        /// <summary>
        /// Joins the treatment variables of each experiment-plot row with this CD_PARCELA, sorted
        /// by name, as "NAME: value; " and keeps the trailing separator. IFNULL shows the numeric
        /// value when the text is null. Two rows A=1 and B="x" give "A: 1; B: x; ", and no rows
        /// give an empty string.
        /// </summary>
        public string VARIAVEIS
        {
            get
            {
                var sql = @"
                select ED.CD_EXP_TRATAMENTO ,IFNULL(ED.TXT_VARIAVEL, ED.VLR_VARIAVEL) TXT_VARIAVEL, ED.NOME_VARIAVEL, ED.VLR_VARIAVEL
                from  SPP_EXPERIMENTO_PARCELA EP
                inner join SPP_EXP_TRATAMENTO_DADOS ED on EP.CD_EXP_TRATAMENTO = ED.CD_EXP_TRATAMENTO
                where EP.CD_PARCELA = {0}
                order by ED.NOME_VARIAVEL
                 ";
                sql = String.Format(sql, this.CD_PARCELA);

                var  resultados =  App.Database.
                    ExecuteEscalar<SPP_EXP_TRATAMENTO_DADOS>(sql);

                var t = string.Empty;
                foreach (var r in resultados)
                {
                    t = t + r.NOME_VARIAVEL + ": " +  r.TXT_VARIAVEL + "; ";
                }

                return t;
            }
        }
        /// <summary>
        /// Returns all stored results for this CD_MEDICAO and CD_PARCELA and queries them again on
        /// every read.
        /// </summary>
        public List<SPP_RESULTADOS2> enviado
        {
            get
            {
                var sql = @"
                select * 
                from  SPP_RESULTADOS2 x 
                where CD_MEDICAO = {0}
                  and CD_PARCELA = {1}
                 ";
               sql = String.Format(sql, this.CD_MEDICAO, this.CD_PARCELA);

               return App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);

            }
        }

        /// <summary>
        /// Picks the list icon in a fixed order. A removed action flag gives the red X. Otherwise,
        /// with at least one result, any result flagged "S" as sent gives blue, FLAG_FINALIZADO "S"
        /// gives green, and anything else gives yellow. No results give plain red. The results
        /// query runs before the removed check, so it runs even for removed plots.
        /// </summary>
        public string ICONE
        {
            get
            {
                var resultados = enviado;


                if (this.FLAG_ACAO_PARCELA == FLAG_ACAO_PARCELA_VALUES.remove)
                {
                    // desenhar um icone de excluido/removido
                    return "iconevermelho_x.png";
                }
                else
                {
                    if (resultados.Count() > 0)
                    {
                        var enviadoS = resultados.Count(a => a.FLAG_ENVIADO == "S");
                        
                        if (enviadoS > 0)
                        {
                            // desenhar um icone azul
                            return "iconeazul.png";
                        }
                        else if (this.FLAG_FINALIZADO == "S")
                        {
                            return "iconeverde.png";
                        }
                        else
                        {
                            return "iconeamarelo.png";
                        }
                    }

                } 
                return "iconevermelho.png";
            }
        }

        /// <summary>
        /// When IsDmsFlagged is true, the decimal text is converted to sexagesimal form using the
        /// "WE" letter pair for X. Otherwise the stored text is returned as it is. COORD_Ystr does
        /// the same with "NS".
        /// </summary>
        [Ignore]
        public string COORD_Xstr
        {
            get
            {
                if (IsDmsFlagged)
                {
                    return DecimalParaDMS(Convert.ToDecimal(this.COORD_X), "WE");
                }

                return this.COORD_X.ToString();
            }
        }

        [Ignore]
        public string COORD_Ystr
        {
            get
            {
                if (IsDmsFlagged)
                {
                    return DecimalParaDMS(Convert.ToDecimal(this.COORD_Y), "NS");
                }

                return this.COORD_Y.ToString();
            }
        }

        /// <summary>
        /// Runs two chained lookups on each read: the measurement by CD_MEDICAO, then its objective
        /// by CD_OBJETIVO_MEDICAO. It is true only when that objective's FLAG_TIPO_COORDENADA is
        /// "M", and false when either row is missing. COORD_Xstr and COORD_Ystr each call it, so
        /// showing one coordinate pair costs four queries.
        /// </summary>
        [Ignore]
        public bool IsDmsFlagged
        {
            get
            {

                var sql = @"SELECT 
                                * 
                            FROM 
                                SPP_MEDICOES A 
                            WHERE 
                                A.CD_MEDICAO = {0} 
                            LIMIT 1";
                sql = String.Format(sql, this.CD_MEDICAO);


                var Medicao =  App.Database.ExecuteEscalar<SPP_MEDICOES>(sql).FirstOrDefault();
                
                if (!DratevikExtend.isEmptyOrNull(Medicao))
                {

                    var sql1 = @"SELECT 
                                * 
                            FROM 
                                SPP_OBJETIVOS_MEDICAO A 
                            WHERE 
                                A.CD_OBJETIVO_MEDICAO = {0} 
                            LIMIT 1";
                    sql1 = String.Format(sql1, Medicao.CD_OBJETIVO_MEDICAO);

                    var objetivosMedicoes = App.Database.
                        ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql1).FirstOrDefault();

                    if (!DratevikExtend.isEmptyOrNull(objetivosMedicoes))
                    {
                        return 
                            objetivosMedicoes.FLAG_TIPO_COORDENADA == FLAG_TIPO_COORDENADA_VALUES.minutos;
                    }

                }

                return false;
            }
        }

        /// <summary>
        /// Hands the value to SexagesimalAngle and formats the result with the given letter pair.
        /// </summary>
        private string DecimalParaDMS(decimal point, string format)
        {
            var valor = SexagesimalAngle.FromDouble(point);
            return valor.ToString(format).ToString();
        }



        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field not reset below, such as the
        /// measurement codes, shape, size, area and cached experiment-plot row, is carried over
        /// from the source plot.
        /// </summary>
        public SPP_MEDICOES_PARCELAS NovaMedicaoParcela()
        {

            var parcela = (SPP_MEDICOES_PARCELAS)this.MemberwiseClone();

            Random rd = new Random();
            // The upper bound of Random.Next is exclusive, so Id falls in 999..9998; it is reused
            // as CD_PARCELA below.
            parcela.Id = rd.Next(999, 9999);

            // Set to the table-wide maximum plus one at the moment of the call; nothing is
            // inserted here.
            parcela.CD_MEDICAO_PARCELA =  LAST_CD();

            parcela.DCR_RAZAO = "";
            parcela.NRO_PARCELA = "0";
            parcela.COORD_X = "0";
            parcela.COORD_Y = "0";
            parcela.FLAG_REMEDICAO = "N";
            parcela.isNovaParcela = true;

            parcela.CD_PARCELA =  parcela.Id;
            parcela.FLAG_FINALIZADO = "N";
            
            // Marks the copy as an addition ("A") instead of leaving the flag copied from the
            // source.
            parcela.FLAG_ACAO_PARCELA =
                FLAG_ACAO_PARCELA_VALUES.add;

            return parcela;
        }

        [Ignore]
        public bool isNovaParcela { get; set; }

        [Ignore]
        public bool isRemoverParcela { get; set; }

        /// <summary>
        /// True when the action flag is "R". It reads the backing field directly, so it sees the
        /// value after the setter's empty-to-"I" rule.
        /// </summary>
        [Ignore]
        public bool isParcelaRemovida
        {
            get
            {
                return _flag_acao_parcela.Equals(
                    FLAG_ACAO_PARCELA_VALUES.remove);
            }
        }

    }

    /// <summary>
    /// Letter codes for FLAG_ACAO_PARCELA: add is "A", edit is "E", remove is "R" and inventario is
    /// "I".
    /// </summary>
    public class FLAG_ACAO_PARCELA_VALUES
    {
        public static string add
        {
            get
            {
                return "A";
            }
        }

        public static string edit
        {
            get
            {
                return "E";
            }
        }

        public static string remove
        {
            get
            {
                return "R";
            }
        }

        public static string inventario
        {
            get
            {
                return "I";
            }
        }
    }

}
