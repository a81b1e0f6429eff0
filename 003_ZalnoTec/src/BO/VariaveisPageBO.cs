/*
 * Reads measurement setup and recorded answers from the local database. Each method builds its SQL
 * text with String.Format and maps the rows through App.Database.ExecuteEscalar. Most lookups take
 * their keys from the answering context in App.Respondendo (MEDICAO, PARCELA, Fila, Arvore, Fuste,
 * Secao), so that context has to be filled in before they are called. VerificaFinalMedicao ties
 * several methods together: it checks the level of the last objective, then asks
 * getSppItensMedIntensidade for an intensity entry, then asks VerificaPulaVariavel about each
 * objective, and that method calls getRetornaFormaTamanho. Many getters catch every exception,
 * print its message and return null, or 0 for the cubage suggestion.
 */
using System;

using System.Linq;
using System.Collections.Generic;
using ZalnoTec.Model;

using ZalnoTec.Class;


namespace ZalnoTec.BO
{
    /// <summary>
    /// The class has no fields. Each call reads App.Database and App.Respondendo at the moment it
    /// runs, so a result always reflects whichever measurement, plot and tree are current at that
    /// time.
    /// </summary>
    public class VariaveisPageBO
    {
        /// <summary>
        /// Integer codes compared against CD_NIVEL. Only parcela and arvore are used by name. The
        /// SQL below uses literal levels 1, 2, 3 and 5, which equal the values of arvore, parcela,
        /// talhao and secao.
        /// </summary>
        enum ENivel { 
            arvore = 1,
            parcela = 2,
            talhao = 3,
            estrato = 4,
            secao = 5,
        }

        /// <summary>
        /// Returns the first SPP_FORMA_TAMANHO row whose CD_VARIAVEL equals the CD_CHAVE of an
        /// objective row that has FLAG_ORIGEM_ITEM_MEDICAO 'V', level 2 and the given item code.
        /// When nothing matches, FirstOrDefault gives null. VerificaPulaVariavel returns true
        /// whenever this lookup finds a row.
        /// </summary>
        public SPP_FORMA_TAMANHO getRetornaFormaTamanho(int cdItensMedicao)
        {
            string sql = @"
                select * 
                from SPP_FORMA_TAMANHO x 
                where exists (
                    select null from SPP_OBJETIVOS_MEDICAO y
                    where y.FLAG_ORIGEM_ITEM_MEDICAO = 'V'
                      and y.CD_NIVEL                 = 2
                      and y.CD_ITENS_MEDICAO         = {0} 
                      and x.CD_VARIAVEL              = y.CD_CHAVE LIMIT 1) LIMIT 1";

            sql = String.Format(sql, cdItensMedicao, (int)ENivel.parcela);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_FORMA_TAMANHO>(sql).FirstOrDefault<SPP_FORMA_TAMANHO>();


        }

        /// <summary>
        /// Finds the result row for the current MEDICAO and PARCELA that carries the given item
        /// code, whatever its row, tree, stem or section. It reads App.Respondendo.MEDICAO and
        /// App.Respondendo.PARCELA, so both must be set before the call. Returns null when no row
        /// matches.
        /// </summary>
        public SPP_RESULTADOS2 getResultadosPageColunaGrid(int cdItensMedicao)
        {
            string sql = @"
                select * 
                from SPP_RESULTADOS2 x 
                where CD_MEDICAO        =  {0}
                  and CD_PARCELA        =  {1}
                  and CD_ITENS_MEDICAO  =  {2}
                limit 1";


            sql = String.Format(sql, App.Respondendo.MEDICAO.CD_MEDICAO, App.Respondendo.PARCELA.CD_PARCELA, cdItensMedicao);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADOS2>(sql).FirstOrDefault<SPP_RESULTADOS2>();
        }

        /// <summary>
        /// Returns every attribute row of group cdChave, sorted by ID_COLETOR so that callers
        /// receive the attributes in a stable order.
        /// </summary>
        public List<SPP_GRUPOS_ATRIBUTOS> getListaAtributos(int cdChave)
        {
            string sql = @"
                select * 
                from SPP_GRUPOS_ATRIBUTOS 
                where CD_GRUPO = {0}
                order by ID_COLETOR";


            sql = String.Format(sql, cdChave);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_GRUPOS_ATRIBUTOS>(sql).ToList<SPP_GRUPOS_ATRIBUTOS>();
        }

        /// <summary>
        /// Uses the same seven-key filter as getResultadoAnterior, but reads
        /// SPP_RESULTADO_ANTERIOR_VAR. It matches the item, the current measurement and its
        /// planting measurement, the plot, and the current row, tree and stem.
        /// </summary>
        public SPP_RESULTADO_ANTERIOR_VAR getResultadoAnteriorVar(int cdItensMedicao)
		{
            string sql = @"
                select * 
                from  SPP_RESULTADO_ANTERIOR_VAR  
                where CD_ITENS_MEDICAO        =  {0}
                  and CD_MEDICAO        =  {1}
                  and CD_MEDICAO_PLANTIO        =  {2}
                  and CD_PARCELA        =  {3}
                  and NUM_FILA          =  {4}
                  and NUM_ARVORE         =  {5}
                  and NUM_FUSTE         =  {6}
                limit 1";


            // The argument order must follow the placeholder indices: Fila fills {4} (NUM_FILA),
            // Arvore fills {5} (NUM_ARVORE) and Fuste fills {6} (NUM_FUSTE). Swapping two of them
            // would still run, but it would match a different tree without any error.
            sql = String.Format(sql, 
                      cdItensMedicao
                    , App.Respondendo.MEDICAO.CD_MEDICAO
                    , App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO
                    , App.Respondendo.PARCELA.CD_PARCELA
                    , App.Respondendo.Fila
                    , App.Respondendo.Arvore
                    , App.Respondendo.Fuste
                );

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADO_ANTERIOR_VAR>(sql).FirstOrDefault<SPP_RESULTADO_ANTERIOR_VAR>();
		}

        /// <summary>
        /// Uses the same key set as getResultadosPage, plus two more conditions on NUM_ARVORE and
        /// NUM_FILA. When App.Respondendo.Fila is 0, the query asks for NUM_FILA = 0 and NUM_FILA
        /// != 0 at once, so no row can match and the method returns null.
        /// </summary>
        public SPP_RESULTADOS2 getResultadosPageSalvaResposta(int cdItensMedicao, int cdPlantio)
        {
            string sql = @"
                select * 
                from SPP_RESULTADOS2 x 
                where CD_PLANTIO        =  {0}
                  and CD_MEDICAO        =  {1}
                  and CD_PARCELA        =  {2}
                  and NUM_ARVORE        =  {3}
                  and NUM_FILA          =  {4}
                  and NUM_FUSTE         =  {5}
                  and NUM_SECAO         =  {6}
                  and CD_ITENS_MEDICAO  =  {7}
                  and NUM_ARVORE        is not null
                  and NUM_FILA          != 0
                limit 1";

            // The placeholders here are {3} for NUM_ARVORE and {4} for NUM_FILA, so Arvore is
            // passed before Fila. That is the opposite of the order used in getResultadoAnterior,
            // so keep the two argument lists matched to their own SQL.
            sql = String.Format(sql, cdPlantio
                                   , App.Respondendo.MEDICAO.CD_MEDICAO
                                   , App.Respondendo.PARCELA.CD_PARCELA
                                   , App.Respondendo.Arvore
                                   , App.Respondendo.Fila
                                   , App.Respondendo.Fuste
                                   , App.Respondendo.Secao
                                   , cdItensMedicao);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADOS2>(sql).FirstOrDefault<SPP_RESULTADOS2>();
        }

        /// <summary>
        /// Finds the single result for the exact position being answered: planting, measurement,
        /// plot, tree, row, stem, section and item. Every key except the planting and item codes
        /// comes from App.Respondendo.
        /// </summary>
        public SPP_RESULTADOS2 getResultadosPage(int cdItensMedicao, int cdPlantio)
        {
            string sql = @"
                select * 
                from SPP_RESULTADOS2 x 
                where CD_PLANTIO       = {0}
                  and CD_MEDICAO       = {1}
                  and CD_PARCELA       = {2}
                  and NUM_ARVORE       = {3}
                  and NUM_FILA         = {4}
                  and NUM_FUSTE        = {5}
                  and NUM_SECAO        = {6}
                  and CD_ITENS_MEDICAO = {7}
                limit 1";


            // The argument order matches the placeholders: Arvore fills {3} and Fila fills {4},
            // just as in getResultadosPageSalvaResposta.
            sql = String.Format(sql, cdPlantio
                                   , App.Respondendo.MEDICAO.CD_MEDICAO
                                   , App.Respondendo.PARCELA.CD_PARCELA
                                   , App.Respondendo.Arvore
                                   , App.Respondendo.Fila
                                   , App.Respondendo.Fuste
                                   , App.Respondendo.Secao
                                   , cdItensMedicao);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADOS2>(sql).FirstOrDefault<SPP_RESULTADOS2>();
        }

        /// <summary>
        /// Finds a level-3 result by planting, objective and key alone. It does not use
        /// App.Respondendo, so the row it returns does not depend on the current plot or tree.
        /// </summary>
        public SPP_RESULTADOS2 getResultadosPageNivel3(int cdChave, int cdPlantio, int cdObjetivoMedicao)
        {
            string sql = @"
                select * 
                from SPP_RESULTADOS2 x 
                where CD_NIVEL            = 3
                  and CD_PLANTIO          = {0}
                  and CD_OBJETIVO_MEDICAO = {1}
                  and CD_CHAVE            = {2}
                limit 1";

 

            // The method takes its parameters as cdChave, cdPlantio, cdObjetivoMedicao, but the
            // placeholders expect plantio {0}, objetivo {1} and chave {2}. The arguments are
            // therefore reordered here.
            sql = String.Format(sql, cdPlantio
                                   , cdObjetivoMedicao
                                   , cdChave);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADOS2>(sql).FirstOrDefault<SPP_RESULTADOS2>();
        }

        /// <summary>
        /// Returns the CD_OPERACAO of the first result row for the current measurement and plot,
        /// but only when that value is positive. For example, a row with CD_OPERACAO 7 gives 7,
        /// while 0, a missing value or no row at all gives null.
        /// </summary>
        public int? getOperacaoResultado()
        {
            int? cdOperacao = null;

            string sql = @"
                select * 
                from SPP_RESULTADOS2 x 
                where CD_MEDICAO          = {0}
                  and CD_PARCELA          = {1}
                limit 1";


            sql = String.Format(sql, App.Respondendo.MEDICAO.CD_MEDICAO
                                   , App.Respondendo.PARCELA.CD_PARCELA);

            SPP_RESULTADOS2 retorno = App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADOS2>(sql).FirstOrDefault<SPP_RESULTADOS2>();

            // The && checks stop at the first one that fails, so CD_OPERACAO is read only after a
            // row has come back.
            if(!retorno.isEmptyOrNull() && !retorno.CD_OPERACAO.isEmptyOrNull() && retorno.CD_OPERACAO > 0 )
                cdOperacao = retorno.CD_OPERACAO;

            return cdOperacao;
        }

        /// <summary>
        /// Returns the validation limits row for the item, or null when the item has none.
        /// </summary>
        public SPP_LIMITES_VALIDACOES getLimitesValidacao(int cdItensMedicao)
        {
            string sql = @"
                select * 
                from SPP_LIMITES_VALIDACOES x 
                where
                   CD_ITENS_MEDICAO = {0}
                limit 1";

            sql = String.Format(sql, cdItensMedicao);

            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_LIMITES_VALIDACOES>(sql).FirstOrDefault<SPP_LIMITES_VALIDACOES>();
        }

        /// <summary>
        /// The previous class of the item at the current row, tree and stem of the plot.
        /// </summary>
        public SPP_RESULTADO_ANTERIOR_GC getResultadoAnterior(int cdItensMedicao)
        {
            // Same filter as getResultadoAnteriorVar, but it reads SPP_RESULTADO_ANTERIOR_GC. All
            // keys except the item code come from App.Respondendo.
            string sql = @"
                select * 
                from SPP_RESULTADO_ANTERIOR_GC x 
                where CD_ITENS_MEDICAO   = {0}
                  and CD_MEDICAO         = {1}
                  and CD_MEDICAO_PLANTIO = {2}
                  and CD_PARCELA         = {3}
                  and NUM_FILA           = {4}
                  and NUM_ARVORE         = {5}
                  and NUM_FUSTE          = {6}
                limit 1";

 
            // Fila, Arvore and Fuste fill {4}, {5} and {6}, which are NUM_FILA, NUM_ARVORE and
            // NUM_FUSTE, in that order.
            sql = String.Format(sql, cdItensMedicao, 
                                     App.Respondendo.MEDICAO.CD_MEDICAO,
                                     App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO,
                                     App.Respondendo.PARCELA.CD_PARCELA, 
                                     App.Respondendo.Fila, 
                                     App.Respondendo.Arvore, 
                                     App.Respondendo.Fuste);


            return App.Database.ExecuteEscalar<ZalnoTec.Model.SPP_RESULTADO_ANTERIOR_GC>(sql).FirstOrDefault<SPP_RESULTADO_ANTERIOR_GC>();

        }

        /// <summary>
        /// Returns true right away when the last objective is at level 2 or 3. Otherwise it returns
        /// false if no intensity entry exists for the level-1 items, and true only if
        /// VerificaPulaVariavel returns true for every objective. The list must not be empty:
        /// LastOrDefault then gives null, and reading CD_NIVEL throws.
        /// </summary>
        public bool VerificaFinalMedicao(List<SPP_OBJETIVOS_MEDICAO> listaObjetivos)
        {
            var items = listaObjetivos;
            var objUltimo = items.LastOrDefault();

            // Levels 2 and 3 equal ENivel.parcela and ENivel.talhao. When the list ends with such
            // an objective, the per-item checks below are skipped.
            if (objUltimo.CD_NIVEL == 2 || objUltimo.CD_NIVEL == 3)
            {
                return true;
            }
            else
            {
                // getSppItensMedIntensidade returns null both when no row matches and when its
                // query fails, and either case makes this method return false.
                if (getSppItensMedIntensidade(listaObjetivos).isEmptyOrNull())
                {
                    return false;
                }

                // The loop covers every objective in the list, not only level-1 ones, and stops at
                // the first item that returns false. Each call runs one or two queries, so a long
                // list costs about one or two queries per item.
                foreach (var objetivos in items)
                {
                    if (!VerificaPulaVariavel(objetivos))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the first intensity entry of FLAG_TIPO 'H' for an item of the given objective.
        /// The join is written as LEFT JOIN, but the WHERE condition on b.CD_OBJETIVO_MEDICAO
        /// removes unmatched rows, so only items of that objective are considered.
        /// </summary>
        public SPP_ITENS_MED_INTENSIDADE getSppItensMedIntensidadeAltura(int cdObjetivoMedicao)
        {
            try
            {
                var query = @"SELECT
                                DISTINCT *
                            FROM 
                                SPP_ITENS_MED_INTENSIDADE a
                                LEFT JOIN SPP_OBJETIVOS_MEDICAO b ON 
                                     a.CD_ITENS_MEDICAO = b.CD_ITENS_MEDICAO
                            WHERE 
                                b.CD_OBJETIVO_MEDICAO={0} AND
                                a.FLAG_TIPO = 'H'
                            LIMIT 1";
                query = string.Format(query, cdObjetivoMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_ITENS_MED_INTENSIDADE>(query);

                return execQuery.FirstOrDefault<SPP_ITENS_MED_INTENSIDADE>();
            }
            catch (System.Exception ex)
            {
                // The caller gets null both for no match and for a failed query, and cannot tell
                // the two apart.
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Joins the CD_ITENS_MEDICAO of the level-1 objectives into a comma list and returns the
        /// first intensity entry among them. For example, objectives at levels 1, 2, 1 with codes
        /// 10, 20, 30 produce "10,30", so the query uses IN (10,30).
        /// </summary>
        private SPP_ITENS_MED_INTENSIDADE getSppItensMedIntensidade(List<SPP_OBJETIVOS_MEDICAO> listaObjetivos)
        {
            int listSize = listaObjetivos.Count();
            string listIntensidadeId = "";
            for (int i = 0; i < listSize; i++)
            {
                if (listaObjetivos[i].CD_NIVEL == 1)
                {
                    string id = listaObjetivos[i].CD_ITENS_MEDICAO.ToString();
                    if (!id.isEmptyOrNull())
                    {
                        // A comma is added only before the second and later ids, so the list never
                        // starts or ends with a comma.
                        if (listIntensidadeId.Length > 0) 
                            listIntensidadeId += "," ;
                        listIntensidadeId += id;
                    } 
                }
            }

            // If no level-1 objective exists, the IN list is empty. Should the database reject
            // that query, the catch returns null, which VerificaFinalMedicao treats as false.
            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_ITENS_MED_INTENSIDADE a
                            WHERE 
                                a.CD_ITENS_MEDICAO IN ({0})
                            LIMIT 1";
                query = string.Format(query, listIntensidadeId);

                var execQuery = App.Database.ExecuteEscalar<SPP_ITENS_MED_INTENSIDADE>(query);

                return execQuery.FirstOrDefault<SPP_ITENS_MED_INTENSIDADE>();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Decides whether an item may be passed over, checking in this order: first the audit-only
        /// flag, then a FORMA_TAMANHO match, then a scoped query. The query returns the item row
        /// when the item has no intensity entry, or when a result in scope carries the entry's
        /// attribute group, either directly or through its functional group. No row means true.
        /// </summary>
        public bool VerificaPulaVariavel(SPP_OBJETIVOS_MEDICAO item)
        {

            // This lookup runs before the audit check, but its result is used only when the item
            // is not audit-exclusive.
            SPP_FORMA_TAMANHO formaTam = getRetornaFormaTamanho(item.CD_ITENS_MEDICAO);

            // For an audit-exclusive item, the result depends only on the current measurement:
            // false when FLAG_AUDITORIA is "S", true otherwise. The comparisons are exact, so "s"
            // or null count as not "S".
            if (item.FLAG_EXCLUSIVO_AUDITORIA == "S")
            {
                if (App.Respondendo.MEDICAO.FLAG_AUDITORIA == "S") return false;
                else return true;
            }

            if (!formaTam.isEmptyOrNull()) return true;

            // These two flags decide which filters go into {3} and {4}. For items at any level
            // other than 1 or 2, both filters are empty and only the planting filter applies.
            bool verParcela = item.CD_NIVEL == (int)ENivel.parcela;
            bool verArvore  = item.CD_NIVEL == (int)ENivel.arvore;

            // {2} holds the planting filter and has no leading "and", while {3} and {4} start with
            // "and". Each placeholder appears in both exists branches, so the same scope limits
            // both the direct attribute-group match and the match through SPP_GRUPOS_FUNCIONAIS.
            string sql = @"select * from SPP_OBJETIVOS_MEDICAO A
                            where CD_ITENS_MEDICAO = {0}
                            and cd_objetivo_medicao = {1} 
                            AND ( not exists(SELECT NULL FROM SPP_ITENS_MED_INTENSIDADE X WHERE X.cd_itens_medicao = A.cd_itens_medicao) 
	                            or  exists (select null from SPP_RESULTADOS2 x,
								                                SPP_ITENS_MED_INTENSIDADE y
				                            where 
                                            {2} 
				                            {3}
				                            {4}
				                            AND A.CD_ITENS_MEDICAO = Y.CD_ITENS_MEDICAO
				                            and X.CD_GRUPO_ATRIBUTO = y.CD_GRUPO_ATRIBUTO
				                            LIMIT 1)
	                            OR
		                            exists(select null from SPP_RESULTADOS2 x,
								                                SPP_ITENS_MED_INTENSIDADE y,
								                                SPP_GRUPOS_FUNCIONAIS Z
				                            where 
                                            {2}
                                            {3}
				                            {4} 
				                            AND A.CD_ITENS_MEDICAO = Y.CD_ITENS_MEDICAO
				                            AND Y.CD_GRUPO_fUNCIONAL = Z.CD_GRUPO_fUNCIONAL
				                            AND X.CD_GRUPO_ATRIBUTO = Z.CD_GRUPO_ATRIBUTO LIMIT 1)
                             ) LIMIT 1";

            string paramPlantio = String.Empty;
            string paramParcela = String.Empty;
            string paramArvore = String.Empty;

            // The mode chooses which key columns to use: inventory mode matches cd_medicao_plantio
            // and cd_medicao_parcela, and other modes match cd_plantio and nro_parcela. For
            // example, in inventory mode with CD_MEDICAO_PLANTIO 5 and CD_MEDICAO_PARCELA 9, a
            // level-2 item gets "x.cd_medicao_plantio = 5" and "and (x.cd_medicao_parcela = 9 or
            // y.cd_nivel = 3)".
            if (Constantes.MODOAPP == Constantes.MODO_INVENTARIO)
            {
                paramPlantio = "x.cd_medicao_plantio = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString();
                paramParcela = (verParcela || verArvore)
                                ? String.Format("and (x.cd_medicao_parcela = {0} or y.cd_nivel = 3)", App.Respondendo.PARCELA.CD_MEDICAO_PARCELA)
                                : String.Empty;
            }
            else
            {
                paramPlantio = "x.cd_plantio = " + App.Respondendo.MEDICAO.CD_PLANTIO.ToString();
                paramParcela = (verParcela || verArvore)
                                ? String.Format("and (x.nro_parcela = {0} or y.cd_nivel = 3)", App.Respondendo.PARCELA.NRO_PARCELA)
                                : String.Empty;
            }

            // Only level-1 items are narrowed to the current tree. With Fila 2, Arvore 14 and
            // Fuste 1, a result counts if it is at 2/14/1, or if its intensity entry is at level 2
            // or 3, which matches at any tree.
            paramArvore = (verArvore)
                            ? String.Format("and ( ( (x.num_fila = {0} and x.num_arvore = {1} and x.num_FUSTE = {2}) or y.cd_nivel in (2,3)))", App.Respondendo.Fila, App.Respondendo.Arvore, App.Respondendo.Fuste)
                            : String.Empty;

            // Both branches always assign paramPlantio before this point, so the where clause
            // never begins with a bare "and".
            sql = String.Format(sql, item.CD_ITENS_MEDICAO, item.CD_OBJETIVO_MEDICAO, paramPlantio, paramParcela, paramArvore);

            var retorno = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql).FirstOrDefault();

            // No row means the item has intensity rules and none of them is met by a result in
            // scope, so the method returns true.
            return retorno.isEmptyOrNull();
        }

        /// <summary>
        /// Uses the same scoping as VerificaPulaVariavel, but counts only intensity entries with
        /// FLAG_OBRIGATORIO 'S' and has no branch for items without entries. It returns true when a
        /// row is found, which is the opposite polarity to VerificaPulaVariavel.
        /// </summary>
        public bool VerificaPerguntaObrigatoria(SPP_OBJETIVOS_MEDICAO item)
        {
            bool verParcela = item.CD_NIVEL == (int)ENivel.parcela;
            bool verArvore = item.CD_NIVEL == (int)ENivel.arvore;

            string sql = @"select * from SPP_OBJETIVOS_MEDICAO A
                            where CD_ITENS_MEDICAO = {0}
                            and cd_objetivo_medicao = {1} 
                            AND ( 
	                            exists (select null from SPP_RESULTADOS2 x,
								                                SPP_ITENS_MED_INTENSIDADE y
				                            where 
                                            {2} 
				                            {3}
				                            {4}
                                            AND Y.FLAG_OBRIGATORIO = 'S'
                                            AND A.CD_ITENS_MEDICAO = Y.CD_ITENS_MEDICAO
				                            and X.CD_GRUPO_ATRIBUTO = y.CD_GRUPO_ATRIBUTO
				                            LIMIT 1)
	                            OR
		                            exists(select null from SPP_RESULTADOS2 x,
								                                SPP_ITENS_MED_INTENSIDADE y,
								                                SPP_GRUPOS_FUNCIONAIS Z
				                            where 
                                            {2}
                                            {3}
				                            {4}
                                            AND Y.FLAG_OBRIGATORIO = 'S'
				                            AND A.CD_ITENS_MEDICAO = Y.CD_ITENS_MEDICAO
				                            AND Y.CD_GRUPO_fUNCIONAL = Z.CD_GRUPO_fUNCIONAL
				                            AND X.CD_GRUPO_ATRIBUTO = Z.CD_GRUPO_ATRIBUTO LIMIT 1)
                             ) LIMIT 1";

            string paramPlantio = String.Empty;
            string paramParcela = String.Empty;
            string paramArvore = String.Empty;

            // Unlike VerificaPulaVariavel, this does not check Constantes.MODOAPP. It always
            // filters on cd_medicao_plantio and cd_medicao_parcela.
            paramPlantio = "x.cd_medicao_plantio = " + App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO.ToString();
            paramParcela = (verParcela || verArvore)
                                ? String.Format("and (x.cd_medicao_parcela = {0} or y.cd_nivel = 3)", App.Respondendo.PARCELA.CD_MEDICAO_PARCELA)
                                : String.Empty;

            paramArvore = (verArvore)
                            ? String.Format("and ( ( (x.num_fila = {0} and x.num_arvore = {1} and x.num_FUSTE = {2}) or y.cd_nivel in (2,3)))", App.Respondendo.Fila, App.Respondendo.Arvore, App.Respondendo.Fuste)
                            : String.Empty;

            sql = String.Format(sql, item.CD_ITENS_MEDICAO, item.CD_OBJETIVO_MEDICAO, paramPlantio, paramParcela, paramArvore);

            var retorno = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(sql).FirstOrDefault();

            // A found row means at least one required intensity entry is met by a result in scope.
            return !retorno.isEmptyOrNull();
        }

        /// <summary>
        /// Looks up a measurement by its code. Returns null when none exists or when the query
        /// fails.
        /// </summary>
        public SPP_MEDICOES getSppMedicoes(int cdMedicao)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_MEDICOES a
                            WHERE 
                                a.CD_MEDICAO={0}
                            LIMIT 1";
                query = string.Format(query, cdMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_MEDICOES>(query);

                return execQuery.FirstOrDefault<SPP_MEDICOES>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up a plot measurement by CD_MEDICAO_PARCELA. Returns null when none exists or when
        /// the query fails.
        /// </summary>
        public SPP_MEDICOES_PARCELAS getSppMedicoesParcela(int cdMedicaoParcela)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_MEDICOES_PARCELAS a
                            WHERE 
                                a.CD_MEDICAO_PARCELA={0}
                            LIMIT 1";
                query = string.Format(query, cdMedicaoParcela);

                var execQuery = App.Database.ExecuteEscalar<SPP_MEDICOES_PARCELAS>(query);

                return execQuery.FirstOrDefault<SPP_MEDICOES_PARCELAS>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns every intensity entry of type 'H' or 'N' for the items of the objective, with no
        /// LIMIT. It returns null on failure, so callers must check for null as well as for an
        /// empty list.
        /// </summary>
        public List<SPP_ITENS_MED_INTENSIDADE> getListSppItensMedIntensidade(int cdObjetivoMedicao)
        {
            try
            {
                var query = @"SELECT
                                DISTINCT *
                            FROM 
                                SPP_ITENS_MED_INTENSIDADE a
                                LEFT JOIN SPP_OBJETIVOS_MEDICAO b ON 
                                     a.CD_ITENS_MEDICAO = b.CD_ITENS_MEDICAO
                            WHERE 
                                b.CD_OBJETIVO_MEDICAO={0} AND
                                a.FLAG_TIPO IN ('H', 'N')";
                query = string.Format(query, cdObjetivoMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_ITENS_MED_INTENSIDADE>(query);

                return execQuery.ToList<SPP_ITENS_MED_INTENSIDADE>();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A null code is formatted as empty text, which leaves no value after "=". If the database
        /// rejects that query, the catch returns null.
        /// </summary>
        public List<SPP_OBJETIVOS_MEDICAO> getListSppObjetivoMedicao(int? cdObjetivoMedicao)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_OBJETIVOS_MEDICAO a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0}";
                query = string.Format(query, cdObjetivoMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(query);

                return execQuery.ToList<SPP_OBJETIVOS_MEDICAO>();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Returns every level 1, 3 or 5 result at the given row, tree and section, measurement,
        /// plot and plot measurement. All keys come from the argument, not from App.Respondendo. It
        /// differs from getListSppResultados2(resultado) only in filtering NUM_SECAO instead of
        /// NUM_FUSTE.
        /// </summary>
        public List<SPP_RESULTADOS2> getListSppResultados2BySection(SPP_RESULTADOS2 resultado)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.NUM_FILA={0} 
                                AND a.NUM_ARVORE={1} 
                                AND a.NUM_SECAO={2}
                                AND a.CD_MEDICAO={3}
                                AND a.CD_PARCELA={4}
                                AND a.CD_MEDICAO_PARCELA={5}
                                AND (a.CD_NIVEL = 1 OR a.CD_NIVEL = 3 OR a.CD_NIVEL = 5)";
                query = string.Format(query,
                    resultado.NUM_FILA,
                    resultado.NUM_ARVORE,
                    resultado.NUM_SECAO,
                    resultado.CD_MEDICAO,
                    resultado.CD_PARCELA,
                    resultado.CD_MEDICAO_PARCELA);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);

                return execQuery.ToList<SPP_RESULTADOS2>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as getListSppResultados2BySection, but it matches the argument's NUM_FUSTE instead
        /// of its NUM_SECAO.
        /// </summary>
        public List<SPP_RESULTADOS2> getListSppResultados2(SPP_RESULTADOS2 resultado)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.NUM_FILA={0} 
                                AND a.NUM_ARVORE={1} 
                                AND a.NUM_FUSTE={2}
                                AND a.CD_MEDICAO={3}
                                AND a.CD_PARCELA={4}
                                AND a.CD_MEDICAO_PARCELA={5}
                                AND (a.CD_NIVEL = 1 OR a.CD_NIVEL = 3 OR a.CD_NIVEL = 5)";
                query = string.Format(query,
                    resultado.NUM_FILA,
                    resultado.NUM_ARVORE,
                    resultado.NUM_FUSTE,
                    resultado.CD_MEDICAO,
                    resultado.CD_PARCELA,
                    resultado.CD_MEDICAO_PARCELA);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);

                return execQuery.ToList<SPP_RESULTADOS2>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first level 1 or 2 result for the plot measurement and measurement, without
        /// a plot filter.
        /// </summary>
        public SPP_RESULTADOS2 getSppResultados2(int cdMedicaoParcela, int cdMedicao)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.CD_MEDICAO_PARCELA={0} 
                                AND a.CD_MEDICAO={1} 
                                AND (a.CD_NIVEL = 1 OR a.CD_NIVEL = 2)
                            LIMIT 1";
                query = string.Format(query,
                    cdMedicaoParcela,
                    cdMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);

                return execQuery.FirstOrDefault<SPP_RESULTADOS2>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as the two-argument overload, with CD_PARCELA added to the filter.
        /// </summary>
        public SPP_RESULTADOS2 getSppResultados2(int cdMedicaoParcela, int cdParcela, int cdMedicao)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.CD_MEDICAO_PARCELA={0} 
                                AND a.CD_PARCELA={1}
                                AND a.CD_MEDICAO={2} 
                                AND (a.CD_NIVEL = 1 OR a.CD_NIVEL = 2)
                            LIMIT 1";
                query = string.Format(query,
                    cdMedicaoParcela,
                    cdParcela,
                    cdMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);

                return execQuery.FirstOrDefault<SPP_RESULTADOS2>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns every result of the plot at any level and for any measurement.
        /// </summary>
        public List<SPP_RESULTADOS2> getListSppResultados2(int cdParcela)
        {
            try
            {
                var query = @"SELECT
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.CD_PARCELA={0}";
                query = string.Format(query,
                    cdParcela);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(query);

                return execQuery.ToList<SPP_RESULTADOS2>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first grouped result at the argument's row, tree and section for its
        /// measurement and plot measurement. Unlike the SPP_RESULTADOS2 lists, it does not filter
        /// on CD_PARCELA.
        /// </summary>
        public SPP_RESULTADOS_LIST_GROUP getSppResultadoListGroupByCubagem(SPP_RESULTADOS2 resultado)
        {
            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS_LIST_GROUP a
                            WHERE 
                                a.NUM_FILA={0} 
                                AND a.NUM_ARVORE={1}
                                AND a.NUM_SECAO={2} 
                                AND a.CD_MEDICAO={3}
                                AND a.CD_MEDICAO_PARCELA={4}
                            LIMIT 1";
                query = string.Format(query,
                    resultado.NUM_FILA,
                    resultado.NUM_ARVORE,
                    resultado.NUM_SECAO,
                    resultado.CD_MEDICAO,
                    resultado.CD_MEDICAO_PARCELA);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(query);

                return execQuery.FirstOrDefault<SPP_RESULTADOS_LIST_GROUP>();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as getSppResultadoListGroupByCubagem, but it matches NUM_FUSTE instead of
        /// NUM_SECAO.
        /// </summary>
        public SPP_RESULTADOS_LIST_GROUP getSppResultadoListGroup(SPP_RESULTADOS2 resultado)
        {
            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS_LIST_GROUP a
                            WHERE 
                                a.NUM_FILA={0} 
                                AND a.NUM_ARVORE={1}
                                AND a.NUM_FUSTE={2} 
                                AND a.CD_MEDICAO={3}
                                AND a.CD_MEDICAO_PARCELA={4}
                            LIMIT 1";
                query = string.Format(query,
                    resultado.NUM_FILA,
                    resultado.NUM_ARVORE,
                    resultado.NUM_FUSTE,
                    resultado.CD_MEDICAO,
                    resultado.CD_MEDICAO_PARCELA);

                var execQuery = App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(query);

                return execQuery.FirstOrDefault<SPP_RESULTADOS_LIST_GROUP>();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up a functional group by its code. Returns null when none is found.
        /// </summary>
        public SPP_GRUPOS_FUNCIONAIS getSppGrupoFuncional(int cdGrupoFuncional)
        {
            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_GRUPOS_FUNCIONAIS a
                            WHERE 
                                a.CD_GRUPO_FUNCIONAL={0}
                            LIMIT 1";

                query = string.Format(query, cdGrupoFuncional);

                var execQuery = App.Database.ExecuteEscalar<SPP_GRUPOS_FUNCIONAIS>(query);

                return execQuery.FirstOrDefault<SPP_GRUPOS_FUNCIONAIS>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // This line is reached only after an exception, because the try block returns on
            // success.
            return null;
        }

        /// <summary>
        /// Returns the objective rows of the objective whose FLAG_ALTURA is exactly 'N'.
        /// </summary>
        public List<SPP_OBJETIVOS_MEDICAO> getSppObjetivosMedicaoSemAltura(int cdObjetivoMedicao)
        {
            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_OBJETIVOS_MEDICAO a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0}
                                AND a.FLAG_ALTURA = 'N'";

                query = string.Format(query, cdObjetivoMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(query);

                return execQuery.ToList<SPP_OBJETIVOS_MEDICAO>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This query has no FLAG_ALTURA condition, so it returns every row of the objective, the
        /// same rows as getListSppObjetivoMedicao for that code.
        /// </summary>
        public List<SPP_OBJETIVOS_MEDICAO> getSppObjetivosMedicaoComAltura(int cdObjetivoMedicao)
        {
            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_OBJETIVOS_MEDICAO a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0}";

                query = string.Format(query, cdObjetivoMedicao);

                var execQuery = App.Database.ExecuteEscalar<SPP_OBJETIVOS_MEDICAO>(query);

                return execQuery.ToList<SPP_OBJETIVOS_MEDICAO>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Suggests a cubage height for section number secao from SPP_CONFIG_SECOES. When
        /// FLAG_RELATIVO is "N", VLR_ALTURA is used as the height itself. Any other flag, including
        /// null, treats VLR_ALTURA as a percentage of alturaCubMax. For example, with alturaCubMax
        /// 20 and VLR_ALTURA 15, the result is 20 × 15 / 100 = 3.
        /// </summary>
        public double getVlrSugeridoCubagem(int cdObjetivoMedicao, int secao, double alturaCubMax)
        {
            double result = 0;

            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_CONFIG_SECOES a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0} AND
                                a.NUM_SEQ={1}
                            LIMIT 1";

                query = string.Format(query, cdObjetivoMedicao, secao);

                var execQuery = App.Database.ExecuteEscalar<SPP_CONFIG_SECOES>(query);

                var retorno = execQuery.FirstOrDefault<SPP_CONFIG_SECOES>();
                // With no configured section, or after a failed query, result stays at its
                // starting value of 0.
                if (retorno != null)
                {
                    if (retorno.FLAG_RELATIVO == "N")
                    {
                        result = Convert.ToDouble(retorno.VLR_ALTURA);
                    }
                    else
                    {
                        result = Convert.ToDouble((alturaCubMax * Convert.ToDouble(retorno.VLR_ALTURA)) / 100,
                            System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Returns null right away when no objective code is given. Otherwise it returns the first
        /// operation for the objective and prescription with FLAG_PADRAO 'S' and FLAG_QUALIDADE
        /// 'N'.
        /// </summary>
        public SPP_OPERACOES getOperacaoParcelaPadrao(int? cdObjetivoMedicao, int cdPrescricao)
        {
            if (!cdObjetivoMedicao.HasValue) return null;

            try
            {
                var query = @"SELECT 
                                *
                            FROM 
                                SPP_OPERACOES a
                            WHERE 
                                a.CD_OBJETIVO_MEDICAO={0} AND
                                a.CD_PRESCRICAO={1} AND
                                a.FLAG_PADRAO='S' AND
                                a.FLAG_QUALIDADE='N'
                            LIMIT 1";

                // The guard above ensures the nullable code has a value here, so it is formatted
                // as its number.
                query = string.Format(query, cdObjetivoMedicao, cdPrescricao);

                var execQuery = App.Database.ExecuteEscalar<SPP_OPERACOES>(query);

                return execQuery.FirstOrDefault<SPP_OPERACOES>();

            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

    }
}
