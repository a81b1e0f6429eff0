/*
 * Keeps the list of measured trees for the plot and measurement held in App.Respondendo, renumbers
 * neighbouring trees or sections when one is inserted or removed, picks dominant trees for the
 * dominant and neural views, and checks a measurement before it may be finished. The static ret,
 * retGrupo, dominantesGrupo and listaItens are shared by the static methods, every page instance
 * and the row cells. Filters fill dominantesGrupo, dominantesDestacar writes the DOMINANTE column
 * from it, and getDominantes reads that column back when ret is empty, so highlighting must come
 * before validating. BtnValidar_Clicked sets the finalizarMedicao flags that BtnFinalizar_Clicked
 * tests before calling ClickaFinalizar.
 */
using ZalnoTec.BO;
using ZalnoTec.Class;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    /// <summary>
    /// Each constructor call clears the shared static collections and assigns a new static
    /// listaItens, so the page built last owns the ListView that Listar and the filters fill, while
    /// the flag fields below stay per instance.
    /// </summary>
    public class ResultadosPage : PagePadrao
    {
        private ResultadosPageBO resultadoPageBO;
        /// <summary>
        /// Set by BtnNeural_Clicked; while true, picking a row reorders the dominant trees around
        /// the picked one instead of reloading the variables page without them.
        /// </summary>
        public bool isNeuralList;
        /// <summary>
        /// True while the dominant view is shown; ListaItens_ItemSelected forwards it to
        /// VariaveisPesquisaPage.reloadListaMedicoes when that page is current.
        /// </summary>
        private bool dominante;
        /// <summary>
        /// Set when BtnValidar_Clicked has already shown its success alert, so BtnFinalizar_Clicked
        /// does not show a second one; once true, the shown code never sets it back to false.
        /// </summary>
        private bool mensagemValidacaoSucesso;
        /// <summary>
        /// Set whenever a check shows its own error alert, so BtnFinalizar_Clicked skips its
        /// generic alert; nothing in the shown code clears it again.
        /// </summary>
        private bool mensagemValidacaoErro;

        /// <summary>
        /// Removes one tree, or one section of a tree when the measurement's FLAG_CUBAGEM is "S",
        /// and closes the gap by shifting the higher numbers down by one in both SPP_RESULTADOS2
        /// and SPP_RESULTADOS_LIST_GROUP. Afterwards it rebinds the current page to a surviving
        /// result and reloads both lists. The cell's remove action deletes the list row itself
        /// before it calls this method.
        /// </summary>
        static public void removerResultado(SPP_RESULTADOS2 res)
        {
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S") // se for cubagem então deve renomear secao apos excluir, para não ficar o ultimo elemento null
            {
                // The removed section number, read from the passed record; .Value throws when the
                // record has no NUM_SECAO, and the shift query below uses it as its lower bound.
                int secao = res.NUM_SECAO.Value;

                #region SPP_RESULTADOS2 
                // Matches on plant, plot, measurement, row, tree and section, so every variable
                // recorded for that section is deleted, not only the passed record.
                var medicoesDelete = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == res.CD_PLANTIO && a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO == res.CD_MEDICAO && a.NUM_FILA == res.NUM_FILA && a.NUM_ARVORE == res.NUM_ARVORE && a.NUM_SECAO == res.NUM_SECAO);
                foreach (SPP_RESULTADOS2 list in medicoesDelete)
                {
                    App.Database.Delete<SPP_RESULTADOS2>(list.Id);
                }

                // Sections above the removed one, read into a list before the loop saves into the
                // same table. Example: sections 1 to 5 with section 3 removed, so 4 becomes 3 and
                // 5 becomes 4, leaving 1 to 4 with no gap.
                var medicoesSecaoMaiores = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == res.CD_PLANTIO && a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO == res.CD_MEDICAO && a.NUM_FILA == res.NUM_FILA && a.NUM_ARVORE == res.NUM_ARVORE && a.NUM_SECAO > secao).ToList();
                foreach (SPP_RESULTADOS2 nov in medicoesSecaoMaiores)
                {
                    // The list row is found by GRUPO, CD_MEDICAO and CD_MEDICAO_PARCELA rather
                    // than by section, so it is found regardless of the number change; when none
                    // exists only the result row is renumbered.
                    var NovaSPPGroup = App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.GRUPO == nov.GRUPO && a.CD_MEDICAO == nov.CD_MEDICAO && a.CD_MEDICAO_PARCELA == nov.CD_MEDICAO_PARCELA).FirstOrDefault();

                    nov.NUM_SECAO = nov.NUM_SECAO - 1;
                    App.Database.Save(nov);
                    if (NovaSPPGroup != null)
                    {
                        // The key fields are copied from the renumbered result, so the list row
                        // shows the new section number.
                        NovaSPPGroup.NUM_ARVORE = nov.NUM_ARVORE;
                        NovaSPPGroup.NUM_FILA = nov.NUM_FILA;
                        NovaSPPGroup.NUM_FUSTE = nov.NUM_FUSTE;
                        NovaSPPGroup.NUM_SECAO = nov.NUM_SECAO;
                        App.Database.Save(NovaSPPGroup);
                    }
                }
                #endregion

            }
            else
            {
                #region DeleteComandoSQL
                // Without the section mode the whole tree goes: all rows of that row and tree
                // except those at CD_NIVEL 2 and 3, which are neither deleted here nor renumbered
                // below. The key values are placed into the SQL text with string.Format.
                string sql = @"delete from SPP_RESULTADOS2 
                                     where CD_MEDICAO_PLANTIO = {0}
                                     and   CD_PARCELA         = {1}
                                     and   CD_MEDICAO         = {2}                    
                                     and   NUM_FILA           = {3}
                                     and   NUM_ARVORE        == {4}    
                                     and   CD_NIVEL not in (2, 3)
                                    ";
                sql = string.Format(sql, res.CD_MEDICAO_PLANTIO, res.CD_PARCELA, res.CD_MEDICAO, res.NUM_FILA, res.NUM_ARVORE);
                App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);

                // The list rows for that tree are deleted with no level filter, so the tree
                // disappears from the list entirely.
                sql = @"delete from SPP_RESULTADOS_LIST_GROUP 
                                     where CD_MEDICAO_PLANTIO = {0}
                                     and   CD_PARCELA         = {1}
                                     and   CD_MEDICAO         = {2}                    
                                     and   NUM_FILA           = {3}
                                     and   NUM_ARVORE        == {4}    
                                    ";
                sql = string.Format(sql, res.CD_MEDICAO_PLANTIO, res.CD_PARCELA, res.CD_MEDICAO, res.NUM_FILA, res.NUM_ARVORE);
                App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);

                // Shifts the later trees of the same row down. Example: tree 3 removed from row 2,
                // so trees 4 and 5 become 3 and 4; the >= bound meets no rows of tree 3 any more
                // because they were deleted just before.
                sql = @"update SPP_RESULTADOS2 
                                     set   NUM_ARVORE         = NUM_ARVORE - 1 
                                     where CD_MEDICAO_PLANTIO = {0}
                                     and   CD_PARCELA         = {1}
                                     and   CD_MEDICAO         = {2}                    
                                     and   NUM_FILA           = {3}
                                     and   NUM_ARVORE        >= {4}    
                                     and   CD_NIVEL not in (2, 3)
                                    ";
                sql = string.Format(sql, res.CD_MEDICAO_PLANTIO, res.CD_PARCELA, res.CD_MEDICAO, res.NUM_FILA, res.NUM_ARVORE);
                App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);

                // Same shift for the list rows, run after their delete, so the list keeps the same
                // tree numbers as SPP_RESULTADOS2.
                sql = @"update SPP_RESULTADOS_LIST_GROUP 
                                           set   NUM_ARVORE         = NUM_ARVORE - 1 
                                           where CD_MEDICAO_PLANTIO = {0}
                                           and   CD_PARCELA         = {1}
                                           and   CD_MEDICAO         = {2}                    
                                           and   NUM_FILA           = {3}
                                           and   NUM_ARVORE        >= {4}    
                                           ";
                sql = string.Format(sql, res.CD_MEDICAO_PLANTIO, res.CD_PARCELA, res.CD_MEDICAO, res.NUM_FILA, res.NUM_ARVORE);
                App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);
                #endregion
            }//fim else

            // Picks the last remaining result of the same row in the order Get returns them; the
            // renumbering of either branch is already saved at this point.
            var sppLast = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == res.CD_PLANTIO && a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO == res.CD_MEDICAO && a.NUM_FILA == res.NUM_FILA).LastOrDefault();

            var pagina2 = App.Navegador.CurrentPage;
            if (sppLast != null)
            {
                // The page is rebound only when a result survives; removing the last result of the
                // row leaves the old binding on the page.
                pagina2.BindingContext = sppLast;
            }

            // Reloads the variables page without dominant tuples, then re-reads the list;
            // Listar(false) keeps ret, so a dominant or neural selection held there survives the
            // removal.
            VariaveisPage.reloadListaMedicoes(false, null, true);

            ResultadosPage.Listar(false);

        }
        /// <summary>
        /// Opens a gap at the position of res and binds a blank SPP_RESULTADOS2 for that position
        /// to the current page so it can be filled in. With FLAG_CUBAGEM "S" the gap is a section
        /// inside the tree; otherwise it is a tree number inside the row. resultadogrupo is the
        /// list row the add action was invoked on.
        /// </summary>
        static public void adicionarResultado(SPP_RESULTADOS2 res, SPP_RESULTADOS_LIST_GROUP resultadogrupo)
        {
            if (App.Respondendo.MEDICAO.FLAG_CUBAGEM == "S")
            {
                #region SPP_RESULTADOS2               
                // Sections at or above the insert point move up by one. Example: sections 1 to 4
                // with res at section 2, so 2, 3 and 4 become 3, 4 and 5 and section 2 is free.
                var medicoesSecaoMaiores = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PLANTIO == res.CD_PLANTIO && a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO == res.CD_MEDICAO && a.NUM_FILA == res.NUM_FILA && a.NUM_ARVORE == res.NUM_ARVORE && a.NUM_SECAO >= res.NUM_SECAO).ToList();
                foreach (SPP_RESULTADOS2 nov in medicoesSecaoMaiores)
                {

                    nov.NUM_SECAO = nov.NUM_SECAO + 1;
                    App.Database.Save(nov);
                }
                // The list rows of those sections move up with them.
                foreach (var grupo in App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.CD_MEDICAO == res.CD_MEDICAO && a.CD_MEDICAO_PARCELA == res.CD_MEDICAO_PARCELA && a.NUM_FILA == res.NUM_FILA && a.NUM_ARVORE == res.NUM_ARVORE && a.NUM_SECAO >= res.NUM_SECAO).ToList())
                {
                    grupo.NUM_SECAO = grupo.NUM_SECAO + 1;
                    App.Database.Save(grupo);
                }
                #endregion

                // A fresh object with only key fields copied, so none of the measured values of
                // the original record are carried over; ManagementUnit holds the unit code as
                // text.
                res = new SPP_RESULTADOS2
                {
                    CD_MEDICAO = res.CD_MEDICAO,
                    CD_PLANTIO = res.CD_PLANTIO,
                    CD_MEDICAO_PLANTIO = res.CD_MEDICAO_PLANTIO,
                    CD_PARCELA = res.CD_PARCELA,
                    NUM_FILA = res.NUM_FILA,
                    NUM_ARVORE = res.NUM_ARVORE,
                    NUM_FUSTE = res.NUM_FUSTE,
                    NUM_SECAO = res.NUM_SECAO,
                    CD_UNIDADE_GESTAO = res.CD_UNIDADE_GESTAO,
                    ManagementUnit = res.CD_UNIDADE_GESTAO.ToString()
                };
                // Binding the blank record makes the current page edit the freed slot instead of
                // the record the action came from.
                App.Navegador.CurrentPage.BindingContext = res;
                // A list row for the new section is saved at once, with the tree, row, stem,
                // section, level and plant keys of the blank record; NOMEITEMMEDICAO comes from
                // nome_variavel of that blank record.
                SPP_RESULTADOS_LIST_GROUP aux = new SPP_RESULTADOS_LIST_GROUP();
                aux.NOMEITEMMEDICAO = res.nome_variavel;
                aux.CD_MEDICAO_PARCELA = res.CD_MEDICAO_PARCELA;
                aux.CD_MEDICAO = res.CD_MEDICAO;
                aux.CD_PARCELA = res.CD_PARCELA;
                aux.NUM_ARVORE = res.NUM_ARVORE;
                aux.NUM_FILA = res.NUM_FILA;
                aux.NUM_FUSTE = res.NUM_FUSTE;
                aux.NUM_SECAO = res.NUM_SECAO;
                aux.CD_NIVEL = res.CD_NIVEL;
                aux.CD_PLANTIO = res.CD_PLANTIO;
                App.Database.Save(aux);
                // The invoked row is appended to retGrupo, but Listar(true) right after replaces
                // retGrupo with a new collection read from the database whenever the plot has
                // results.
                ResultadosPage.retGrupo.Add(resultadogrupo);
                Listar(true);
                ((MasterDetailPage)App.Navegador.Parent).IsPresented = false;

            }
            else
            {
                // Later trees of the row move up by one. Example: trees 3, 4 and 5 with res at
                // tree 3 become 4, 5 and 6, so number 3 is free; rows at CD_NIVEL 2 and 3 keep
                // their numbers.
                string sqla = @"update SPP_RESULTADOS2 
                                     set   NUM_ARVORE         = NUM_ARVORE +1 
                                     where CD_MEDICAO_PLANTIO = {0}
                                     and   CD_PARCELA         = {1}
                                     and   CD_MEDICAO         = {2}                    
                                     and   NUM_FILA           = {3}
                                     and   NUM_ARVORE        >= {4}    
                                     and   CD_NIVEL not in (2, 3)
                                    ";
                sqla = string.Format(sqla, res.CD_MEDICAO_PLANTIO, res.CD_PARCELA, res.CD_MEDICAO, res.NUM_FILA, res.NUM_ARVORE);
                App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sqla);

                // Same shift for the list rows, so the list and the results keep matching tree
                // numbers.
                string sqla2 = @"update SPP_RESULTADOS_LIST_GROUP 
                                           set   NUM_ARVORE         = NUM_ARVORE +1 
                                           where CD_MEDICAO_PLANTIO = {0}
                                           and   CD_PARCELA         = {1}
                                           and   CD_MEDICAO         = {2}                    
                                           and   NUM_FILA           = {3}
                                           and   NUM_ARVORE        >= {4}    
                                           ";
                sqla2 = string.Format(sqla2, res.CD_MEDICAO_PLANTIO, res.CD_PARCELA, res.CD_MEDICAO, res.NUM_FILA, res.NUM_ARVORE);
                App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sqla2);

                // Blank record carrying the freed tree number and no section; in this branch it is
                // only bound to the page, and nothing here saves it or adds a list row for it.
                res = new SPP_RESULTADOS2
                {
                    CD_MEDICAO = res.CD_MEDICAO,
                    CD_PLANTIO = res.CD_PLANTIO,
                    CD_PARCELA = res.CD_PARCELA,
                    NUM_FILA = res.NUM_FILA,
                    NUM_ARVORE = res.NUM_ARVORE,
                    NUM_FUSTE = res.NUM_FUSTE,
                    CD_MEDICAO_PLANTIO = res.CD_MEDICAO_PLANTIO,
                    CD_UNIDADE_GESTAO = res.CD_UNIDADE_GESTAO
                };
                App.Navegador.CurrentPage.BindingContext = res;

                ((MasterDetailPage)App.Navegador.Parent).IsPresented = false;
            }

            // Runs after both branches, so in the section mode the list is reloaded a second time.
            Listar(true);

        }

        /// <summary>
        /// Recarrega a listagem de resultados da parcela respondida
        /// </summary>
        /// <param name="clear">limpa os resultados antes de recarregar</param>
        /// <returns>lista de grupos de resultados</returns>
        public static IEnumerable<SPP_RESULTADOS_LIST_GROUP> Listar(bool clear = true)
        {
            // Only ret is emptied here; retGrupo is not cleared but replaced below.
            if (clear)
            {
                ret.Clear();
            }
            ResultadosPageBO resultadoBO = new ResultadosPageBO();
            // When the plot has no results, retGrupo is left as it was, so the ListView keeps
            // showing whatever it held before.
            if (!resultadoBO.getSppResultados2(App.Respondendo.PARCELA.CD_PARCELA, App.Respondendo.MEDICAO.CD_MEDICAO).isEmptyOrNull())
            {
                // A new collection is created on each reload, so anything still holding the
                // previous retGrupo reference no longer sees changes; ItemsSource is reassigned
                // below to point the list at the new one.
                retGrupo = new ObservableCollection<SPP_RESULTADOS_LIST_GROUP>(resultadoBO.getSppResultadosListGroup(App.Respondendo.PARCELA.CD_MEDICAO_PARCELA, App.Respondendo.PARCELA.CD_PARCELA, App.Respondendo.MEDICAO.CD_MEDICAO));
            }
            listaItens.ItemsSource = retGrupo;
            return retGrupo;
        }

        public ResultadosPage()
        {
            resultadoPageBO = new ResultadosPageBO();
            // Wipes the shared collections before the new ListView is created, so a new page
            // starts with an empty list until Listar or a filter fills it.
            clear();
            // Replaces the static ListView; from here on static methods such as Listar write to
            // this instance. HasUnevenRows lets cells take different heights.
            listaItens = new ListView() { HasUnevenRows = true };
            listaItens.ItemsSource = retGrupo;
            // Each row is an ItemResultado cell bound to one SPP_RESULTADOS_LIST_GROUP.
            var template = new DataTemplate(typeof(ItemResultado));
            listaItens.ItemTemplate = template;
            listaItens.ItemSelected += ListaItens_ItemSelected;
            listaItens.Refreshing += ListaItens_Refreshing;
            listaItens.IsPullToRefreshEnabled = true;
        }

        /// <summary>
        /// Pull to refresh reloads with clear, which drops any dominant or neural selection held in
        /// ret; EndRefresh and IsRefreshing stop the refresh indicator.
        /// </summary>
        private void ListaItens_Refreshing(object sender, EventArgs e)
        {
            ResultadosPage.Listar();
            listaItens.EndRefresh();
            listaItens.IsRefreshing = false;
        }

        /// <summary>
        /// onClick do Botão Dominante da página de Resultados
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="texto"></param>
        public void BtnDominante_Clicked(object sender, EventArgs e, string texto)
        {
            // Order matters: the filter fills dominantesGrupo, dominantesDestacar writes DOMINANTE
            // from it, and dominantesValidar finds the trees through getDominantes, which reads
            // those flags back when ret is empty. The result of dominantesValidar is not used
            // here; it only marks rows through setValidRow.
            filtragemVisualizacao(texto);

            dominantesDestacar();
            dominantesValidar();
        }

        /// <summary>
        /// All five start true, so a check that never ran does not block finishing;
        /// BtnValidar_Clicked and listagemNeural set to false the ones that fail.
        /// </summary>
        private bool finalizarMedicaoDominante = true;
        private bool finalizarMedicaoFixoRelativa = true;
        private bool finalizarMedicaoNivel3 = true;
        private bool finalizarMedicaoNeurais = true;
        private bool finalizarMedicaoFotos = true;

        /// <summary>
        /// Filtragem de visualização dominante ou visualizar todos
        /// </summary>
        /// <param name="texto"> Texto que se vê qual é o botão clicado se é de todos intensidade ou neural, quando essa tela é chamada pela paginaNeural</param>
        private void filtragemVisualizacao(string texto)
        {
            // The plot-measurement row supplies AREA_PARCELA for the row limit; SingleOrDefault
            // throws if two rows share the same CD_MEDICAO_PARCELA.
            var salvaId = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
            SPP_MEDICOES_PARCELAS isCubagem = App.Database.Get<SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PARCELA == salvaId).SingleOrDefault();

            // Showing all reloads with clear, which empties ret but leaves dominantesGrupo as it
            // was, and turns pull to refresh back on.
            if (texto == AppResources.viewAll)
            {
                dominante = false;
                listaItens.ItemsSource = Listar();
                listaItens.IsPullToRefreshEnabled = true;
            }
            else
            {
                // Any other text selects the dominant view, whose list is built by hand, so pull
                // to refresh is turned off to keep Listar from replacing it.
                dominante = true;
                listaItens.IsPullToRefreshEnabled = false;
                if (App.Respondendo.MEDICAO.FLAG_AUDITORIA != "S")
                {
                    #region getDominanteAndNivels

                    // The objective item flagged FLAG_DOMINANTE "S" gives CD_CHAVE, the variable
                    // whose values rank the trees.
                    SPP_OBJETIVOS_MEDICAO DOMINANTE = App.Database.Get<SPP_OBJETIVOS_MEDICAO>()
                       .Where(a => a.FLAG_DOMINANTE == "S" && a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO)
                       .FirstOrDefault();

                    var opcoes = App.Database.Get<SPP_OBJETIVOS_MEDICAO>()
                        .Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO);
                    SPP_ITENS_MED_INTENSIDADE MedicoesIntendidade = null;
                    foreach (var aux in opcoes)
                    {
                        // Takes the first objective item that has an intensity definition of
                        // FLAG_TIPO "H"; its FLAG_ORIGEM, group codes and VLR_FATOR shape the
                        // query below.
                        MedicoesIntendidade = App.Database.Get<SPP_ITENS_MED_INTENSIDADE>().Where(a => a.FLAG_TIPO == "H" && a.CD_ITENS_MEDICAO == aux.CD_ITENS_MEDICAO).FirstOrDefault();
                        if (!MedicoesIntendidade.isEmptyOrNull())
                        {
                            break;
                        }
                    }
                    #endregion

                    #region ExecutaSql
                    // Keeps the dominant variable's rows of origin 'V' for trees in the intensity
                    // item's group: for FLAG_ORIGEM 'F' a tree counts when any of its rows has an
                    // attribute group in the item's functional group, for 'G' when any row has the
                    // item's attribute group. Trees are ranked highest value first, limited to
                    // area over factor converted by Convert.ToInt16, which rounds halves to even.
                    // Example: area 400, factor 100 gives 4 rows; 450 over 100 is 4.5, rounded to
                    // 4.
                    string sql = $@"
                            SELECT *
                            FROM 
                            (            
                                SELECT *
                                FROM SPP_RESULTADOS2 A
                                WHERE CD_MEDICAO = {App.Respondendo.MEDICAO.CD_MEDICAO}
                                AND CD_MEDICAO_PARCELA = {App.Respondendo.PARCELA.CD_MEDICAO_PARCELA}
                                AND CD_CHAVE = {DOMINANTE.CD_CHAVE} AND FLAG_ORIGEM_ITEM_MEDICAO = 'V'
                                AND (
                                        (
                                        '{MedicoesIntendidade.FLAG_ORIGEM}' = 'F' 
                                        AND EXISTS(SELECT NULL FROM SPP_RESULTADOS2 X, SPP_GRUPOS_FUNCIONAIS Y
                                        WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                        AND X.NUM_FILA = A.NUM_FILA
                                        AND X.NUM_ARVORE = A.NUM_ARVORE 
                                        AND X.NUM_FUSTE = A.NUM_FUSTE
                                        AND {MedicoesIntendidade.CD_GRUPO_FUNCIONAL} = Y.CD_GRUPO_FUNCIONAL
                                        AND X.CD_GRUPO_ATRIBUTO = Y.CD_GRUPO_ATRIBUTO)
                                        )
                                        OR
                                        (
                                            '{MedicoesIntendidade.FLAG_ORIGEM}' = 'G' 
                                            AND EXISTS(SELECT NULL FROM SPP_RESULTADOS2 X
                                                WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                                AND X.NUM_FILA = A.NUM_FILA
                                                AND X.NUM_ARVORE = A.NUM_ARVORE 
                                                AND X.NUM_FUSTE = A.NUM_FUSTE 
                                                AND X.CD_GRUPO_ATRIBUTO = {MedicoesIntendidade.CD_GRUPO_ATRIBUTO})
                                        )
                                    )
                                ORDER BY VLR_VARIAVEL DESC
                            ) A
                            limit  {Convert.ToInt16(isCubagem.AREA_PARCELA / MedicoesIntendidade.VLR_FATOR)}";

                    List<SPP_RESULTADOS2> retDominantesCubagem = new List<SPP_RESULTADOS2>();
                    retDominantesCubagem = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);
                    #endregion

                    // The shared collections are cleared in place before refilling, so the
                    // ListView bound to retGrupo updates without a new ItemsSource.
                    ret.Clear();
                    retGrupo.Clear();
                    dominantesGrupo.Clear();

                    if (MedicoesIntendidade != null)
                    {
                        foreach (var aux in retDominantesCubagem)
                        {
                            // Each ranked result maps to its list row through GRUPO; a result
                            // without a list row adds null to both collections.
                            var AuxRetGroup = App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.GRUPO == aux.GRUPO && a.CD_MEDICAO == aux.CD_MEDICAO && a.CD_MEDICAO_PARCELA == aux.CD_MEDICAO_PARCELA).FirstOrDefault();
                            retGrupo.Add(AuxRetGroup);
                            dominantesGrupo.Add(AuxRetGroup);
                        }
                    }
                }
                else
                {
                    // In an audit measurement the dominant trees come from
                    // SPP_DOMINANTES_AUDITORIA for the current plot measurement, matched by row,
                    // tree and stem.
                    string sql = @"select * from SPP_RESULTADOS_LIST_GROUP A 
                                       where EXISTS(select * from SPP_DOMINANTES_AUDITORIA D
                                                        where D.CD_MEDICAO_PARCELA={0}
                                                        AND D.NUM_FILA = A.NUM_FILA
                                                        AND D.NUM_ARVORE = A.NUM_ARVORE 
                                                        AND D.NUM_FUSTE = A.NUM_FUSTE)";
                    sql = string.Format(sql, App.Respondendo.PARCELA.CD_MEDICAO_PARCELA);
                    var sppAuditoriaGroup = App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);

                    ret.Clear();
                    retGrupo.Clear();
                    dominantesGrupo.Clear();

                    foreach (var aux in sppAuditoriaGroup)
                    {
                        // Each audited list row is read again by GRUPO, measurement and plot
                        // measurement, and the first stored match is what the list shows.
                        var last = App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.GRUPO == aux.GRUPO && a.CD_MEDICAO == aux.CD_MEDICAO && a.CD_MEDICAO_PARCELA == aux.CD_MEDICAO_PARCELA).FirstOrDefault();
                        retGrupo.Add(last);
                        dominantesGrupo.Add(last);
                    }
                }
            }
        }
        /// <summary>
        /// Marks each dominant tree 'S' or 'N' in the validado column and returns true only when
        /// every tree has at least as many level-1 results as the objective has level-1 items.
        /// Example: 3 level-1 items and a tree with 2 results give 'N' for that tree and false
        /// overall, while the loop still marks the remaining trees. An empty dominant list or any
        /// exception gives false.
        /// </summary>
        public bool dominantesValidar()
        {
            bool ret = true;
            try
            {
                var dominantes = getDominantes();

                if (dominantes.isEmptyOrNull())
                {
                    return false;
                }

                int nivelArvore = 1;
                // The objective is taken from the first dominant result, and every tree is
                // compared against this single count.
                int opcoes = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == dominantes.First().CD_OBJETIVO_MEDICAO && a.CD_NIVEL == nivelArvore).Count();


                foreach (var aux in dominantes)
                {
                    var sppResultado = getSppResultados2(aux);
                    // When a tree has no list row this is null; setValidRow reads its Id inside
                    // its own try, so that tree is simply left unmarked.
                    var AuxRetGroup = getOneSppGrupoBySppResultados2(aux);
                    if (sppResultado.Count() < opcoes)
                    {
                        ret = false;
                        setValidRow(AuxRetGroup, false);
                    }
                    else
                    {
                        setValidRow(AuxRetGroup, true);
                    }
                }
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
                return false;
            }

            return ret;
        }
        /// <summary>
        /// Sets DOMINANTE to 1 on the list rows in dominantesGrupo and to 0 on every other level-1
        /// list row of the same measurement, plot and objective, one UPDATE per row. The keys come
        /// from the first entry, so an empty dominantesGrupo throws at the index and the catch
        /// leaves all flags unchanged.
        /// </summary>
        public void dominantesDestacar()
        {
            try
            {
                var CD_MEDICAO = dominantesGrupo[0].CD_MEDICAO;
                var CD_PARCELA = dominantesGrupo[0].CD_PARCELA;
                var CD_OBJETIVO_MEDICAO = dominantesGrupo[0].CD_OBJETIVO_MEDICAO;
                var todosGrupos = getSppGrupos(CD_MEDICAO, CD_PARCELA, CD_OBJETIVO_MEDICAO);
                foreach (var row in todosGrupos)
                {
                    // Membership is tested by Id, so rows in dominantesGrupo that were loaded by a
                    // different query still match their database rows.
                    if (dominantesGrupo.Any(d => d.Id.Equals(row.Id)))
                    {
                        setRowAsDominante(row, true);
                    }
                    else
                    {
                        setRowAsDominante(row, false);
                    }
                }
            }
            catch (Exception ext)
            {
                Console.WriteLine(ext.Message);
            }
        }
        /// <summary>
        /// Writes 1 or 0 to DOMINANTE of one list row and returns false when the statement throws;
        /// getDominantesSppResultados2 later compares this column with 1.
        /// </summary>
        private bool setRowAsDominante(SPP_RESULTADOS_LIST_GROUP row, bool toColor = true)
        {
            int shouldBeDominante = toColor ? 1 : 0;
            try
            {
                string sql = @"UPDATE 
                                SPP_RESULTADOS_LIST_GROUP
                            SET
                                DOMINANTE = {0}
                            WHERE
                                Id = {1}";
                sql = string.Format(sql, shouldBeDominante, row.Id);
                App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);
                return true;
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes 'S' or 'N' to validado of one list row and returns false when the statement
        /// throws; dominantesValidar ignores the return value.
        /// </summary>
        private bool setValidRow(SPP_RESULTADOS_LIST_GROUP row, bool isValid)
        {
            string shouldBeDominante = isValid ? "S" : "N";
            try
            {
                string sql = @"UPDATE 
                                SPP_RESULTADOS_LIST_GROUP
                            SET
                                validado = '{0}'
                            WHERE
                                Id = {1}";
                sql = string.Format(sql, shouldBeDominante, row.Id);
                App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);
                return true;
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
                return false;
            }
        }

        /// <summary>
        /// The neural button text switches to the neural list and sends its dominant trees to
        /// VariaveisPage; any other text falls back to the filter and a plain reload with pull to
        /// refresh on. Returns listagemNeural's result in the neural case and true otherwise.
        /// </summary>
        public bool BtnNeural_Clicked(object sender, EventArgs e, string texto)
        {
            bool retorno = true;

            if (texto == AppResources.neuralNetwork)
            {
                isNeuralList = true;
                retorno = listagemNeural(false);
                dominantesRespostas();
            }
            else
            {
                isNeuralList = false;
                Reload(texto);
                VariaveisPage.reloadListaMedicoes(false, null, true);
                listaItens.IsPullToRefreshEnabled = true;
            }

            return retorno;
        }

        /// <summary>
        /// Level-1 list rows of one measurement, plot and objective; returns null on failure, which
        /// makes the foreach in dominantesDestacar throw into its catch.
        /// </summary>
        private List<SPP_RESULTADOS_LIST_GROUP> getSppGrupos(int cdMedicao, int cdParcela, int cdObjetoMedicao)
        {
            try
            {
                string sql = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS_LIST_GROUP a
                            WHERE 
                                CD_NIVEL = 1
                                AND a.CD_MEDICAO={0} 
                                AND a.CD_PARCELA={1}
                                and a.CD_OBJETIVO_MEDICAO={2}
";
                sql = string.Format(sql, cdMedicao, cdParcela, cdObjetoMedicao);
                var a = App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);
                return a.ToList();
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);

            }
            return null;
        }


        /// <summary>
        /// Chooses up to four dominant trees from ret. When ret is empty it reads them from the
        /// DOMINANTE flags in the database; with exactly four, or fewer than four, it returns ret
        /// as it is; with more than four it keeps the first, the last and two positions near the
        /// quartiles. Returns null on an exception.
        /// </summary>
        private List<SPP_RESULTADOS2> getDominantes()
        {

            try
            {
                var retDominantes = ret;
                if (retDominantes.isEmptyOrNull() || retDominantes.Count() == 0)
                {
                    return getDominantesSppResultados2();
                }

                // Four is the target number of dominant trees.
                int dominante = 4;
                if (retDominantes.Count() == dominante && !retDominantes.isEmptyOrNull())
                {
                    return retDominantes.ToList();
                }
                else if (retDominantes.Count() > dominante)
                {
                    // Worked example with 7 rows: total 8, notaQuartil trunc(8/2) = 4, keyQ3 4 +
                    // trunc(8/4) = 6, so the second pick is index 5; a is 4 - trunc(6/4) = 3, so
                    // the third pick is index 2. With 6 rows: total 7, keyQ3 3 + 1 = 4 gives index
                    // 3, a 3 - trunc(5/4) = 2 gives index 1.
                    var keyResultados = new List<SPP_RESULTADOS2>();
                    var total = retDominantes.Count() + 1;

                    var notaQuartil = Math.Truncate(((decimal)total / 2));
                    var keyQ3 = notaQuartil + Math.Truncate((decimal)total / 4);
                    var SecondNum = retDominantes.ElementAt(Convert.ToInt32(keyQ3 - 1));


                    var a = notaQuartil - Math.Truncate((decimal)(total - 2) / 4);
                    var third = retDominantes.ElementAt(Convert.ToInt32(a - 1));


                    // The result is not in position order: the upper quartile pick comes before
                    // the lower one, so 7 rows yield indexes 0, 5, 2, 6.
                    keyResultados.Add(retDominantes.First());
                    keyResultados.Add(SecondNum);
                    keyResultados.Add(third);
                    keyResultados.Add(retDominantes.Last());
                    return keyResultados;

                }
                else
                {
                    return retDominantes.ToList();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;

        }

        /// <summary>
        /// First list row with the same plot measurement, plot, row, tree and stem; null when none
        /// matches or the query fails.
        /// </summary>
        private SPP_RESULTADOS_LIST_GROUP getOneSppGrupoBySppResultados2(SPP_RESULTADOS2 sppResultados2)
        {
            try
            {
                string sql = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS_LIST_GROUP a
                            WHERE 
                                a.CD_MEDICAO_PARCELA={0} 
                                AND a.CD_PARCELA={1} 
                                AND a.NUM_FILA={2}
                                AND a.NUM_ARVORE={3}
                                AND a.NUM_FUSTE={4}
                            LIMIT
                                1";
                sql = string.Format(sql
                    , sppResultados2.CD_MEDICAO_PARCELA
                    , sppResultados2.CD_PARCELA
                    , sppResultados2.NUM_FILA
                    , sppResultados2.NUM_ARVORE
                    , sppResultados2.NUM_FUSTE);
                return App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql).FirstOrDefault();
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
                return null;
            }
        }

        /// <summary>
        /// All level-1 results of one tree, matched by plant, plot, measurement, row, tree and
        /// stem; null on failure.
        /// </summary>
        private List<SPP_RESULTADOS2> getSppResultados2(SPP_RESULTADOS2 sppResultados2)
        {
            try
            {
                string sql = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE 
                                a.CD_NIVEL = 1
                                AND a.CD_PLANTIO={0} 
                                AND a.CD_PARCELA={1}
                                AND a.CD_MEDICAO={2} 
                                AND a.NUM_FILA={3}
                                AND a.NUM_ARVORE={4}
                                AND a.NUM_FUSTE={5}";
                sql = string.Format(sql
                    , sppResultados2.CD_PLANTIO
                    , sppResultados2.CD_PARCELA
                    , sppResultados2.CD_MEDICAO
                    , sppResultados2.NUM_FILA
                    , sppResultados2.NUM_ARVORE
                    , sppResultados2.NUM_FUSTE);
                return App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql).ToList();
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
                return null;
            }
        }

        /// <summary>
        /// Level-1 results of a plot and measurement whose list row has DOMINANTE 1, ordered by
        /// value ascending, then row, tree and stem. Without an argument it uses the current plot,
        /// taking the measurement from App.Respondendo.PARCELA.CD_MEDICAO.
        /// </summary>
        private List<SPP_RESULTADOS2> getDominantesSppResultados2(SPP_RESULTADOS2 sppResultados2 = null)
        {
            int? parcela = new int?(sppResultados2.isEmptyOrNull() ? App.Respondendo.PARCELA.CD_PARCELA : sppResultados2.CD_PARCELA);
            int? medicao = new int?(sppResultados2.isEmptyOrNull() ? App.Respondendo.PARCELA.CD_MEDICAO : sppResultados2.CD_MEDICAO);
            try
            {
                var sql = @"SELECT 
                                *
                            FROM 
                                SPP_RESULTADOS2 a
                            WHERE
                                a.CD_NIVEL = 1 AND
                                a.CD_PARCELA={0} AND 
                                a.CD_MEDICAO={1}
                           ORDER BY
                                 a.VLR_VARIAVEL, 
                                 a.NUM_FILA,
                                 a.NUM_ARVORE,
                                 a.NUM_FUSTE";
                sql = string.Format(sql, parcela, medicao);
                var retDominantes = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);

                var resultadosCompareFilas = new List<SPP_RESULTADOS2>();
                if (!retDominantes.isEmptyOrNull())
                {
                    var astatus = 1;
                    foreach (var resultado in retDominantes.ToList())
                    {
                        // Each result runs its own list-row query; a result with no list row makes
                        // reading DOMINANTE throw, and the catch returns null for the whole call.
                        // A tree with several level-1 results is added once per result.
                        if (getOneSppGrupoBySppResultados2(resultado).DOMINANTE == astatus)
                        {
                            resultadosCompareFilas.Add(resultado);
                        }
                    }

                }
                return resultadosCompareFilas;
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
                return null;
            }
        }


        /// <summary>
        /// Listagem do botão da neural da página de resultados, lista neural e as 4 dominantes caso não exista a quantidade necessaria de medições
        /// </summary>
        /// <returns>bool se é válido</returns>
        public bool listagemNeural(bool validacao)
        {
            // Outside audit, the neural intensity item selects and ranks the candidate trees; in
            // audit the trees come from SPP_DOMINANTES_AUDITORIA exactly as in
            // filtragemVisualizacao.
            if (App.Respondendo.MEDICAO.FLAG_AUDITORIA != "S")
            {
                var salvaId = App.Respondendo.PARCELA.CD_MEDICAO_PARCELA;
                SPP_MEDICOES_PARCELAS isCubagem = App.Database.Get<SPP_MEDICOES_PARCELAS>().Where(a => a.CD_MEDICAO_PARCELA == salvaId).SingleOrDefault();


                #region getDominanteAndNivels

                // Same dominant variable lookup as in filtragemVisualizacao; its CD_CHAVE picks
                // the rows that rank the trees.
                SPP_OBJETIVOS_MEDICAO DOMINANTE = App.Database.Get<SPP_OBJETIVOS_MEDICAO>()
                      .Where(a => a.FLAG_DOMINANTE == "S"
                                            && a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO)
                      .FirstOrDefault();

                var opcoes = from aux in App.Database.Get<SPP_OBJETIVOS_MEDICAO>()
                             where aux.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO
                             select aux;
                SPP_ITENS_MED_INTENSIDADE MedicoesNeural = null;
                foreach (var aux in opcoes)
                {
                    // First objective item with an intensity definition of FLAG_TIPO "N"; its
                    // origin and group codes filter the trees.
                    MedicoesNeural = App.Database.Get<SPP_ITENS_MED_INTENSIDADE>().Where(a => a.FLAG_TIPO == "N" && a.CD_ITENS_MEDICAO == aux.CD_ITENS_MEDICAO).FirstOrDefault();
                    if (MedicoesNeural != null)
                    {
                        break;
                    }
                }
                #endregion

                #region ExecutaSql
                // Same tree filter as the dominant view, but ordered ascending by value, then row,
                // tree and stem, and with no row limit, so every qualifying tree is a candidate.
                string sql = @"
                        SELECT *
                        FROM 
                        (            
                            SELECT *
                            FROM SPP_RESULTADOS2 A
                            WHERE CD_MEDICAO = {0}
                            AND CD_MEDICAO_PARCELA = {1}
                            AND CD_CHAVE = {2} AND FLAG_ORIGEM_ITEM_MEDICAO = 'V'
                            AND (
                                    (
                                    '{3}' = 'F' 
                                    AND EXISTS(SELECT NULL FROM SPP_RESULTADOS2 X, SPP_GRUPOS_FUNCIONAIS Y
                                    WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                    AND X.NUM_FILA = A.NUM_FILA
                                    AND X.NUM_ARVORE = A.NUM_ARVORE 
                                    AND X.NUM_FUSTE = A.NUM_FUSTE
                                    AND {4} = Y.CD_GRUPO_FUNCIONAL
                                    AND X.CD_GRUPO_ATRIBUTO = Y.CD_GRUPO_ATRIBUTO)
                                    )
                                    OR
                                    (
                                        '{3}' = 'G' 
                                        AND EXISTS(SELECT NULL FROM SPP_RESULTADOS2 X
                                            WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                            AND X.NUM_FILA = A.NUM_FILA
                                            AND X.NUM_ARVORE = A.NUM_ARVORE 
                                            AND X.NUM_FUSTE = A.NUM_FUSTE 
                                            AND X.CD_GRUPO_ATRIBUTO = {5})
                                    )
                                )
                            ORDER BY VLR_VARIAVEL, NUM_FILA, NUM_ARVORE, NUM_FUSTE
                        ) A";
                sql = string.Format(sql,
                    App.Respondendo.MEDICAO.CD_MEDICAO,
                    App.Respondendo.PARCELA.CD_MEDICAO_PARCELA,
                    DOMINANTE.CD_CHAVE,
                    MedicoesNeural.FLAG_ORIGEM,
                    MedicoesNeural.CD_GRUPO_FUNCIONAL,
                    MedicoesNeural.CD_GRUPO_ATRIBUTO,
                    Convert.ToInt16(isCubagem.AREA_PARCELA / MedicoesNeural.VLR_FATOR)
                );
                var retDominantes = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sql);
                #endregion
                ret.Clear();

                if (MedicoesNeural != null)
                {
                    foreach (var aux in retDominantes)
                    {
                        // Several rows per tree can come back; only the first per plot
                        // measurement, row, tree and stem is kept, so ret ends up with one row per
                        // tree, lowest value first.
                        if (!ret.Any(a => a.CD_MEDICAO_PARCELA == aux.CD_MEDICAO_PARCELA
                                        && a.NUM_FILA == aux.NUM_FILA
                                        && a.NUM_ARVORE == aux.NUM_ARVORE
                                        && a.NUM_FUSTE == aux.NUM_FUSTE))
                        {
                            ret.Add(aux);
                        }
                    }
                }
                int maxDominantes = 4;
                if (ret != null)
                {
                    // With exactly four candidate trees they are used directly as the dominants.
                    if (ret != null && ret.Count() == maxDominantes)
                    {
                        retGrupo.Clear();
                        dominantesGrupo.Clear();
                        foreach (var aux in ret)
                        {
                            var AuxRetGroup = getOneSppGrupoBySppResultados2(aux);
                            if (!AuxRetGroup.isEmptyOrNull())
                            {
                                dominantesGrupo.Add(AuxRetGroup);
                                retGrupo.Add(AuxRetGroup);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise getDominantes reduces ret: more than four become four through
                        // the quartile picks, fewer than four stay as they are, and none falls
                        // back to the stored DOMINANTE flags. ret is then rebuilt from that result
                        // so later calls to getDominantes see the same selection.
                        var retAux = getDominantes();
                        ret.Clear();
                        retGrupo.Clear();
                        dominantesGrupo.Clear();
                        foreach (var aux in retAux)
                        {
                            var AuxRetGroup = getOneSppGrupoBySppResultados2(aux);
                            ret.Add(aux);
                            if (!AuxRetGroup.isEmptyOrNull())
                            {
                                dominantesGrupo.Add(AuxRetGroup);
                                retGrupo.Add(AuxRetGroup);
                            }
                        }
                    }

                    // With validacao, every result of neural type FLAG_TIPO 'N' for each chosen
                    // tree is loaded and checked for a zero value.
                    if (validacao)
                    {
                        List<SPP_RESULTADOS2> brd = new List<SPP_RESULTADOS2>();
                        foreach (var aux in ret)
                        {
                            string sqlResultado = @"select *
                                    from SPP_RESULTADOS2 a inner join 
                                    SPP_ITENS_MED_INTENSIDADE b
                                    on a.CD_ITENS_MEDICAO=b.CD_ITENS_MEDICAO
                                    where a.CD_MEDICAO_PARCELA={0} 
                                        and a.CD_PARCELA={1} 
                                        and b.FLAG_TIPO='N'
                                        and a.NUM_FILA={2}
                                        and a.NUM_ARVORE={3}
                                        and a.NUM_FUSTE={4}
                                    ";
                            sqlResultado = string.Format(sqlResultado,
                                App.Respondendo.PARCELA.CD_MEDICAO_PARCELA,
                                App.Respondendo.PARCELA.CD_PARCELA,
                                aux.NUM_FILA,
                                aux.NUM_ARVORE,
                                aux.NUM_FUSTE);
                            var retAux6 = App.Database.ExecuteEscalar<SPP_RESULTADOS2>(sqlResultado);
                            brd.AddRange(retAux6);
                        }
                        // Stops at the first zero and reports its item name and tree number; each
                        // nonzero row before it sets finalizarMedicaoDominante to true, so it ends
                        // false only when a zero is found.
                        foreach (var aux in brd)
                        {
                            if (Convert.ToDouble(aux.VLR_VARIAVEL) == 0)
                            {
                                App.Navegador.DisplayAlert(AppResources.neuralValidation, AppResources.neuralValidationMessage + aux.NOMEITEMMEDICAO + " - " + AppResources.tree + ":" + aux.NUM_ARVORE.ToString(), AppResources.ok);
                                finalizarMedicaoDominante = false;
                                mensagemValidacaoErro = true;
                                break;
                            }
                            else
                            {
                                finalizarMedicaoDominante = true;
                            }
                        }
                        // The selection is copied before the shared collections are cleared, so
                        // the loop below iterates the copy.
                        var verificados = ret.ToList();
                        ret.Clear();
                        retGrupo.Clear();
                        dominantesGrupo.Clear();
                        // The list is rebuilt from the trees checked above, in descending
                        // CD_RESULTADO order.
                        foreach (var aux in verificados.OrderByDescending(a => a.CD_RESULTADO))
                        {
                            var AuxRetGroup = getOneSppGrupoBySppResultados2(aux);
                            if (!AuxRetGroup.isEmptyOrNull())
                            {
                                dominantesGrupo.Add(AuxRetGroup);
                                retGrupo.Add(AuxRetGroup);
                            }
                        }
                    }
                    // The neural list is built by hand, so pull to refresh is turned off to keep
                    // Listar from replacing it.
                    listaItens.IsPullToRefreshEnabled = false;
                    return true;
                }
                App.Navegador.DisplayAlert(AppResources.alerta, AppResources.favorInserirMin4Valores, AppResources.ok);
                listaItens.IsPullToRefreshEnabled = true;
                return false;

            }
            else
            {
                string sql = @"select * from SPP_RESULTADOS_LIST_GROUP A 
                                       where EXISTS(select * from SPP_DOMINANTES_AUDITORIA D
                                                        where D.CD_MEDICAO_PARCELA={0}
                                                        AND D.NUM_FILA = A.NUM_FILA
                                                        AND D.NUM_ARVORE = A.NUM_ARVORE 
                                                        AND D.NUM_FUSTE = A.NUM_FUSTE)";
                sql = string.Format(sql, App.Respondendo.PARCELA.CD_MEDICAO_PARCELA);
                var sppAuditoriaGroup = App.Database.ExecuteEscalar<SPP_RESULTADOS_LIST_GROUP>(sql);

                ret.Clear();
                retGrupo.Clear();
                dominantesGrupo.Clear();

                foreach (var aux in sppAuditoriaGroup)
                {
                    var last = App.Database.Get<SPP_RESULTADOS_LIST_GROUP>().Where(a => a.GRUPO == aux.GRUPO && a.CD_MEDICAO == aux.CD_MEDICAO && a.CD_MEDICAO_PARCELA == aux.CD_MEDICAO_PARCELA).FirstOrDefault();
                    retGrupo.Add(last);
                    dominantesGrupo.Add(last);
                }
                listaItens.IsPullToRefreshEnabled = false;
                return true;
            }
        }

        /// <summary>
        /// onClick do Botão Validar da página de resultados
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BtnValidar_Clicked(object sender, EventArgs e)
        {
            //metodo que valida o botão de finalizar medição, setando as variaveis finalizarMedicaoDominante,finalizarMedicaoFixoRelativa,finalizarMedicaoNivel3,finalizarMedicaoNeurais,finalizarMedicaoFotos como false ou mensagemValidacaoErro = true caso tenha erro
            //e mensagemValidacaoSucesso = true caso seja validado medições
            try
            {

                // The neural check runs only when permiteRedesNeurais is set; it highlights and
                // then validates the current dominants in the same order as BtnDominante_Clicked.
                if (App.Respondendo.permiteRedesNeurais)
                {
                    dominantesDestacar();
                    bool vld = dominantesValidar();
                    if (vld)
                    {
                        finalizarMedicaoNeurais = true;
                    }
                    else
                    {
                        finalizarMedicaoNeurais = false;
                        App.Navegador.DisplayAlert(AppResources.error, AppResources.notMeasuresDominantes, AppResources.ok);
                        mensagemValidacaoErro = true;
                    }
                }

                // FirstOrDefault expects the objective to exist; when a photo is compulsory,
                // ExistFotoMedicaoPlantio must find one for ID_PROJETO, CD_TALHAO, NRO_PARCELA and
                // CD_MEDICAO_PLANTIO.
                if (App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).FirstOrDefault().FLAG_FOTO_OBRIGATORIA == FLAG_FOTO_OBRIGATORIA_VALUES.SIM)
                {
                    ResultadosPageBO resultado2 = new ResultadosPageBO();
                    var b = resultado2.ExistFotoMedicaoPlantio(App.Respondendo.MEDICAO.ID_PROJETO, App.Respondendo.MEDICAO.CD_TALHAO, App.Respondendo.PARCELA.NRO_PARCELA, App.Respondendo.MEDICAO.CD_MEDICAO_PLANTIO);
                    if (!b)
                    {
                        finalizarMedicaoFotos = false;
                        App.Navegador.DisplayAlert(AppResources.error, AppResources.takePicture, AppResources.ok);
                        mensagemValidacaoErro = true;
                    }
                    else
                    {
                        finalizarMedicaoFotos = true;
                    }
                }
                else
                {
                    finalizarMedicaoFotos = true;
                }

                // Lists the objective's intensity items of FLAG_TIPO 'H' with their variable name
                // and factor; each is checked below for complete dominant values. The objective
                // code is appended to the SQL as text.
                var sql = @"SELECT 
                                        a.CD_ITENS_MED_INTENSIDADE,
                                        a.FLAG_tipo,
                                        b.nom_chave VARIAVEL, VLR_FATOR 
                                        FROM 
                                            SPP_ITENS_MED_INTENSIDADE a,
                                            spp_objetivos_medicao b 
                                        where 
                                            a.cd_itens_medicao = b.cd_itens_medicao
                                        and a.flag_tipo in ('H') 
                                        and b.cd_objetivo_medicao =" + App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO;
                List<ValidaDominante> brd = new List<ValidaDominante>();

                var validador = App.Database.ExecuteEscalar<ResultadoSelecaoValidacao>(sql);

                bool retorno = false;
                // Plot area for the row limit; when no plot measurement matches, reading
                // AREA_PARCELA throws into the catch, which blocks finishing.
                var areaParcela = App.Database.Get<SPP_MEDICOES_PARCELAS>()
                    .Where(a => a.CD_MEDICAO_PARCELA == App.Respondendo.PARCELA.CD_MEDICAO_PARCELA
                    && a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO)
                    .FirstOrDefault().AREA_PARCELA;

                foreach (var aux in validador)
                {
                    // For the top-ranked trees of the item's group, TOTAL_GRUPO adds 1 per tree
                    // and TOTAL_VAR adds 1 when that tree has a positive value for the item's
                    // variable, so the sums differ when any top tree lacks the value. Example: a
                    // limit of 4 with values on 3 trees gives 4 against 3, an error.
                    string sqlDominate = @"SELECT SUM(TOTAL_GRUPO) TOTAL_GRUPO,SUM(TOTAL_VAR) TOTAL_VAR
                                                    FROM (
                                                        select 1 TOTAL_GRUPO,
                                                        (SELECT 1 FROM SPP_RESULTADOS2 X WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA 
                                                        AND X.NUM_FILA = A.NUM_FILA AND X.NUM_ARVORE = A.NUM_ARVORE AND X.NUM_FUSTE = A.NUM_FUSTE
                                                        AND X.VLR_vARIAVEL > 0 AND X1.FLAG_ORIGEM_ITEM_MEDICAO = X.FLAG_ORIGEM_ITEM_MEDICAO AND X1.CD_CHAVE = X.CD_CHAVE) TOTAL_VAR
                                                        FROM SPP_RESULTADOS2 A,
                                                            SPP_ITENS_MED_INTENSIDADE B,
                                                            SPP_OBJETIVOS_MEDICAO C,
                                                            SPP_OBJETIVOS_MEDICAO X1                                                    
                                                        WHERE A.CD_MEDICAO_PARCELA = {0}
                                                        AND B.CD_ITENS_MED_INTENSIDADE = {1}
                                                      --  AND B.FLAG_TIPO = 'H' 
                                                        AND C.FLAG_DOMINANTE = 'S'                                                
                                                        AND C.CD_OBJETIVO_MEDICAO = A.CD_OBJETIVO_MEDICAO
                                                        AND A.FLAG_ORIGEM_ITEM_MEDICAO = C.FLAG_ORIGEM_ITEM_MEDICAO
                                                        AND A.CD_CHAVE = C.CD_CHAVE                      
                                                        AND B.CD_ITENS_MEDICAO = X1.CD_ITENS_MEDICAO
                                                        AND 
                                                        (
                                                            (B.FLAG_ORIGEM = 'F' 
                                                            AND EXISTS(SELECT NULL FROM SPP_RESULTADOS2 X, SPP_GRUPOS_FUNCIONAIS Y
                                                            WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                                            AND X.NUM_FILA = A.NUM_FILA
                                                            AND X.NUM_ARVORE = A.NUM_ARVORE 
                                                            AND X.NUM_FUSTE = A.NUM_FUSTE
                                                            AND B.CD_GRUPO_FUNCIONAL = Y.CD_GRUPO_FUNCIONAL
                                                            AND X.CD_GRUPO_ATRIBUTO = Y.CD_GRUPO_ATRIBUTO)
                                                        )
                                                        OR
                                                        (
                                                            B.FLAG_ORIGEM = 'G' 
                                                            AND EXISTS(SELECT NULL FROM SPP_RESULTADOS2 X
                                                                WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                                                AND X.NUM_FILA = A.NUM_FILA
                                                                AND X.NUM_ARVORE = A.NUM_ARVORE 
                                                                AND X.NUM_FUSTE = A.NUM_FUSTE 
                                                             AND X.CD_GRUPO_ATRIBUTO = B.CD_GRUPO_ATRIBUTO)
                                                             )
                                                        )
                                                        ORDER BY A.VLR_VARIAVEL DESC
                                                        LIMIT {2}
                                                        )";
                    // The limit is area over factor with Math.Round on decimal, which rounds
                    // halves to even, using the factor of the first 'H' item for every item.
                    // Example: area 250 with factor 100 gives 2.5, rounded to 2.
                    sqlDominate = string.Format(sqlDominate, App.Respondendo.PARCELA.CD_MEDICAO_PARCELA, aux.CD_ITENS_MED_INTENSIDADE, Math.Round(areaParcela / (decimal)validador.FirstOrDefault().VLR_FATOR));

                    brd.AddRange(App.Database.ExecuteEscalar<ValidaDominante>(sqlDominate));
                    // brd keeps the sums of earlier items as well and retorno is never set back to
                    // false, so the first mismatch found names the current item and both loops
                    // stop.
                    foreach (var retorna in brd)
                    {
                        if (retorna.TOTAL_GRUPO != retorna.TOTAL_VAR)
                        {
                            retorno = true;
                        }

                        if (retorno == true)
                        {
                            App.Navegador.DisplayAlert(AppResources.error, AppResources.notMeasuresDominantes + aux.VARIAVEL, AppResources.ok);
                            finalizarMedicaoDominante = false;
                            mensagemValidacaoErro = true;
                            break;
                        }
                        else
                        {
                            finalizarMedicaoDominante = true;
                        }
                    }

                    if (retorno)
                    {
                        break;
                    }
                }

                // Intensity items of FLAG_TIPO 'F' and 'R' for the objective, checked below for
                // how many results carry their variable.
                sql = @"SELECT a.CD_ITENS_MED_INTENSIDADE,a.FLAG_tipo ,b.nom_chave VARIAVEL, VLR_FATOR 
                                        FROM SPP_ITENS_MED_INTENSIDADE a,
                                        spp_objetivos_medicao b 
                                        where a.cd_itens_medicao = b.cd_itens_medicao
                                        and a.flag_tipo in ('F','R') 
                                        and b.cd_objetivo_medicao =" + App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO;

                var valid = App.Database.ExecuteEscalar<ResultadoSelecaoValidacao>(sql);

                bool msg1 = true;
                string msgTotalString = string.Empty;
                foreach (var aux in valid)
                {
                    // Over all results of the plot measurement in the item's group, TOTAL_GRUPO
                    // counts those results, TOTAL_ESPERADO averages the item's VLR_FATOR, and
                    // TOTAL_VAR sums, per result, how many rows of that tree hold the item's
                    // variable.
                    string sqlFixa = @"SELECT COUNT(*) TOTAL_GRUPO,
                                                AVG(VLR_FATOR) TOTAL_ESPERADO,SUM(
                                                (
                                                    select count(*)
                                                    from spp_resultados2 x,
                                                        SPP_OBJETIVOS_MEDICAO Y 
                                                    WHERE X.CD_MEDICAO_PARCELA = A.CD_MEDICAO_PARCELA
                                                    AND X.NUM_FILA = A.NUM_FILA
                                                    AND X.NUM_ARVORE = A.NUM_ARVORE
                                                    AND X.NUM_FUSTE = A.NUM_FUSTE 
                                                    and Y.CD_ITENS_MEDICAO = B.CD_ITENS_MEDICAO
                                                    AND X.FLAG_ORIGEM_ITEM_MEDICAO = Y.FLAG_ORIGEM_ITEM_MEDICAO
                                                    AND X.CD_CHAVE = Y.CD_CHAVE
                                                )) TOTAL_VAR
                                                FROM SPP_RESULTADOS2 A,
                                                SPP_ITENS_MED_INTENSIDADE B
                                                WHERE A.CD_MEDICAO_PARCELA = {0}
                                                AND B.CD_ITENS_MED_INTENSIDADE = {1}
                                                AND(
                                                    (B.FLAG_ORIGEM = 'G' AND A.CD_GRUPO_ATRIBUTO = B.CD_GRUPO_ATRIBUTO)
                                                    OR
                                                    (B.FLAG_ORIGEM = 'F' AND A.CD_GRUPO_ATRIBUTO IN(SELECT Y.CD_GRUPO_ATRIBUTO FROM SPP_GRUPOS_FUNCIONAIS Y WHERE Y.CD_GRUPO_FUNCIONAL = B.CD_GRUPO_FUNCIONAL))
                                                    )";
                    sqlFixa = string.Format(sqlFixa, App.Respondendo.PARCELA.CD_MEDICAO_PARCELA, aux.CD_ITENS_MED_INTENSIDADE);
                    var cmpA = App.Database.ExecuteEscalar<ResultadoValidacao>(sqlFixa);
                    foreach (var aux1 in cmpA)
                    {

                        // The required count. For 'F' it is the factor capped by the group size:
                        // factor 5 with 12 results needs 5, factor 5 with 3 results needs 3. For
                        // 'R' the factor is a percentage of the group: 40 results at 25 need 10.
                        // Any other type leaves 0, which any count meets.
                        float total = 0;
                        if (aux.FLAG_tipo == "F")
                        {
                            total = Math.Min(aux1.TOTAL_ESPERADO, aux1.TOTAL_GRUPO);
                        }
                        else if (aux.FLAG_tipo == "R")
                        {
                            total = (aux1.TOTAL_GRUPO * aux1.TOTAL_ESPERADO) / 100;
                        }

                        msg1 = aux1.TOTAL_VAR >= total;
                        if (msg1 == false)
                        {
                            msgTotalString = MessageErro(aux.FLAG_tipo, aux.VARIAVEL);
                            break;
                        }
                    }
                    // The outer loop breaks on the first failing item, so only one fixed or
                    // relative message is shown.
                    if (msg1 == false)
                    {
                        msgTotalString = MessageErro(aux.FLAG_tipo, aux.VARIAVEL);
                        break;
                    }
                }
                if (msg1 == true)
                {
                    finalizarMedicaoFixoRelativa = true;
                }
                else
                {
                    App.Navegador.DisplayAlert(AppResources.erro, msgTotalString, AppResources.ok);
                    finalizarMedicaoFixoRelativa = false;
                    mensagemValidacaoErro = true;
                }

                // Counts every level-3 result of the measurement across its plots and compares it
                // with the number of objective items of any level.
                int totalResultado = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_MEDICAO == App.Respondendo.MEDICAO.CD_MEDICAO && a.CD_NIVEL == 3).Count();
                int opcoes = App.Database.Get<SPP_OBJETIVOS_MEDICAO>().Where(a => a.CD_OBJETIVO_MEDICAO == App.Respondendo.MEDICAO.CD_OBJETIVO_MEDICAO).Count();
                // The level step runs only when the other four flags hold; otherwise
                // finalizarMedicaoNivel3 keeps the value from the previous call.
                if (finalizarMedicaoDominante && finalizarMedicaoFixoRelativa && finalizarMedicaoNeurais && finalizarMedicaoFotos)
                {
                    // nivelTotal "nivel3" needs the two counts to match, "nivel2" passes without
                    // counting, and any other value or a count mismatch shows the warning to
                    // complete the collection and blocks finishing.
                    if (App.Respondendo.nivelTotal == "nivel3" && totalResultado == opcoes)
                    {
                        App.Navegador.DisplayAlert(AppResources.success, AppResources.sucessValidate, AppResources.ok);
                        mensagemValidacaoSucesso = true;
                        finalizarMedicaoNivel3 = true;
                    }
                    else if (App.Respondendo.nivelTotal == "nivel2")
                    {
                        App.Navegador.DisplayAlert(AppResources.success, AppResources.sucessValidate, AppResources.ok);
                        mensagemValidacaoSucesso = true;
                        finalizarMedicaoNivel3 = true;
                    }
                    else
                    {
                        App.Navegador.DisplayAlert(AppResources.aviso, AppResources.favorCompletarAColeta, AppResources.ok);
                        finalizarMedicaoNivel3 = false;
                    }
                }
            }
            catch (Exception exe)
            {
                // A validation that did not run to the end does not let the measurement finish.
                finalizarMedicaoNivel3 = false;
                // Pull to refresh is turned back on so the list can be reloaded after the error.
                listaItens.IsPullToRefreshEnabled = true;
                App.Navegador.DisplayAlert(AppResources.erro, exe.Message, AppResources.ok);
            }
        }

        /// <summary>
        /// retorna mensagem de erro, quando é não validado pela intensidade.
        /// </summary>
        /// <param name="tipo">Fixo ou Relativa</param>
        /// <returns>string de erro</returns>
        private string MessageErro(string tipo, string variavelName)
        {
            // Builds the message from two resource texts with the type and the variable name
            // placed between them; "F" gives "fixa", "R" gives "Relativa", anything else an empty
            // type. tipo must not be null.
            string brn = AppResources.intensityMeasuredError + " {0} " + AppResources.intensityMeasuredError2 + " {1}";
            string tipoValida = string.Empty;
            if (tipo.Equals("F"))
            {
                tipoValida = "fixa";
            }
            else if (tipo.Equals("R"))
            {
                tipoValida = "Relativa";
            }
            return string.Format(brn, tipoValida, variavelName); ;
        }
        /// <summary>
        /// Sends the dominant trees as (NUM_FILA, NUM_ARVORE, NUM_FUSTE) tuples to VariaveisPage.
        /// With rowSelected the picked tree takes slot 0 and the rest follow from slot 1: dominants
        /// A, B, C, D with C picked give C, A, B, D. If the picked record is not a dominant, the
        /// fourth tree writes past the array; the exception is only logged and the page is not
        /// reloaded.
        /// </summary>
        private void dominantesRespostas(SPP_RESULTADOS2 rowSelected = null)
        {
            try
            {
                var dominantes = getDominantes();
                if (!dominantes.isEmptyOrNull())
                {
                    // One slot per dominant tree; .Value on a missing row, tree or stem number
                    // throws into the catch.
                    var tupleDominates = new Tuple<int, int, int>[dominantes.Count()];
                    var proximo = 1;

                    // Adiciona um tuple a mais onde da para a fila,arvore clicada, por motivo de tabulação no resultadopage
                    for (var i = 0; i < tupleDominates.Count(); i++)
                    {
                        if (rowSelected != null)
                        {
                            // Matching is by Id of SPP_RESULTADOS2, so the picked record must be
                            // the very row getDominantes returned, not just any result of the same
                            // tree.
                            if (dominantes[i].Id == rowSelected.Id)
                            {
                                tupleDominates[0] = new Tuple<int, int, int>(
                                    dominantes[i].NUM_FILA.Value,
                                    dominantes[i].NUM_ARVORE.Value,
                                    dominantes[i].NUM_FUSTE.Value
                                );
                            }
                            else
                            {
                                // The other trees keep their order in the slots after it.
                                tupleDominates[proximo++] = new Tuple<int, int, int>(
                                    dominantes[i].NUM_FILA.Value,
                                    dominantes[i].NUM_ARVORE.Value,
                                    dominantes[i].NUM_FUSTE.Value
                                );
                            }
                        }
                        else
                        {
                            tupleDominates[i] = new Tuple<int, int, int>(
                                    dominantes[i].NUM_FILA.Value,
                                    dominantes[i].NUM_ARVORE.Value,
                                    dominantes[i].NUM_FUSTE.Value
                                );
                        }
                    }

                    VariaveisPage.reloadListaMedicoes(true, tupleDominates, true);
                }
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
            }
        }


        // Na tela de resultados quando é selecionadao um item na lista do resultado page, seta no sppresultados no bindcontext, e chama a tela de variaveis
        // caso o item selecionado seja da neural e clique no dominante não estara mais no formato neural
        private void ListaItens_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {


            // Acts only while VariaveisPage or VariaveisPesquisaPage is current; on any other page
            // a selection does nothing.
            if (e.SelectedItem != null && App.Navegador.CurrentPage is VariaveisPage)
            {

                var res = (SPP_RESULTADOS_LIST_GROUP)e.SelectedItem;
                // The first result with the list row's plot, plant measurement, GRUPO and plot
                // measurement becomes the page's binding; null when none matches.
                var var = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO_PLANTIO == res.CD_MEDICAO_PLANTIO && a.GRUPO == res.GRUPO && a.CD_MEDICAO_PARCELA == res.CD_MEDICAO_PARCELA).FirstOrDefault();
                App.Navegador.CurrentPage.BindingContext = var;


                // In the neural list the picked tree is moved first among the dominant tuples;
                // otherwise the page reloads with no tuples.
                if (isNeuralList)
                {
                    dominantesRespostas(var);
                }
                else
                {
                    VariaveisPage.reloadListaMedicoes(false, null, true);
                }
                ((MasterDetailPage)App.Navegador.Parent).IsPresented = false;
            }
            else if (e.SelectedItem != null && App.Navegador.CurrentPage is VariaveisPesquisaPage)
            {
                var res = (SPP_RESULTADOS_LIST_GROUP)e.SelectedItem;
                var var = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO_PLANTIO == res.CD_MEDICAO_PLANTIO && a.GRUPO == res.GRUPO && a.CD_MEDICAO_PARCELA == res.CD_MEDICAO_PARCELA).FirstOrDefault();
                App.Navegador.CurrentPage.BindingContext = var;


                // The search page receives this page's dominante flag and no tuples.
                VariaveisPesquisaPage.reloadListaMedicoes(dominante, null, true);
                ((MasterDetailPage)App.Navegador.Parent).IsPresented = false;
            }
        }

        /// <summary>
        /// Finishing first reruns every check through BtnValidar_Clicked, then needs all five flags
        /// before ClickaFinalizar is called. DisplayAlert is not awaited, so ClickaFinalizar can
        /// run while an alert is still open.
        /// </summary>
        public void BtnFinalizar_Clicked(object sender, EventArgs e, VariaveisPage variaveis)
        {

            BtnValidar_Clicked(null, null);
            if (finalizarMedicaoDominante && finalizarMedicaoFixoRelativa && finalizarMedicaoNivel3 && finalizarMedicaoNeurais && finalizarMedicaoFotos)
            {
                // A success alert is added only when validation did not already show one.
                if (!mensagemValidacaoSucesso)
                {
                    App.Navegador.DisplayAlert(AppResources.success, AppResources.sucessValidate, AppResources.ok);
                    mensagemValidacaoSucesso = false;
                }
                variaveis.ClickaFinalizar();
            }
            else
            {
                // The generic alert appears only when no check has shown its own error.
                if (!mensagemValidacaoErro)
                {
                    App.Navegador.DisplayAlert(AppResources.alert, AppResources.invalidValuesmeasurement, AppResources.ok);
                }
            }
        }
        /// <summary>
        /// The search-page overload needs only the dominant, fixed or relative and level flags; the
        /// neural and photo results do not block it.
        /// </summary>
        public void BtnFinalizar_Clicked(object sender, EventArgs e, VariaveisPesquisaPage variaveis)
        {
            BtnValidar_Clicked(null, null);
            if (finalizarMedicaoDominante && finalizarMedicaoFixoRelativa && finalizarMedicaoNivel3)
            {
                if (!mensagemValidacaoSucesso)
                {
                    App.Navegador.DisplayAlert(AppResources.success, AppResources.sucessValidate, AppResources.ok);
                    mensagemValidacaoSucesso = false;
                }
                variaveis.ClickaFinalizar();
            }
            else
            {
                if (!mensagemValidacaoErro)
                {
                    App.Navegador.DisplayAlert(AppResources.alert, AppResources.invalidValuesmeasurement, AppResources.ok);
                }
            }
        }
        /// <summary>
        /// Filter errors are logged to the console; whatever the filter had cleared or filled
        /// before the error stays in the shared collections.
        /// </summary>
        public void Reload(string texto)
        {
            try
            {
                filtragemVisualizacao(texto);
            }
            catch (Exception exe)
            {
                Console.WriteLine(exe.Message);
            }
        }
        /// <summary>
        /// Stack para retornar as grids das listagens de visualização, caso uma das grids não popule, e a outra popule ela fique responsiva, e nao fique uma em cima da outra, e caso uma delas nao populer, irá ter espaçamento entre elas
        /// </summary>
        /// <returns></returns>
        public StackLayout grids()
        {
            // Returns a horizontal stack holding one empty horizontal stack; both expand from the
            // top.
            StackLayout layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            layout.Children.Add(new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
            });

            return layout;
        }
        /// <summary>
        /// Results behind the dominant and neural selections; getDominantes reads this first, and
        /// only an empty ret makes it fall back to the stored flags.
        /// </summary>
        public static ObservableCollection<SPP_RESULTADOS2> ret = new ObservableCollection<SPP_RESULTADOS2>();
        /// <summary>
        /// The list rows shown by listaItens; Listar replaces the collection, while the filters
        /// clear and refill it in place.
        /// </summary>
        public static ObservableCollection<SPP_RESULTADOS_LIST_GROUP> retGrupo = new ObservableCollection<SPP_RESULTADOS_LIST_GROUP>();
        /// <summary>
        /// The list rows currently treated as dominant; dominantesDestacar turns them into
        /// DOMINANTE flags in the database.
        /// </summary>
        public static ObservableCollection<SPP_RESULTADOS_LIST_GROUP> dominantesGrupo = new ObservableCollection<SPP_RESULTADOS_LIST_GROUP>();
        /// <summary>
        /// Computed once when the type is initialised, from ret as it is at that moment; it is a
        /// separate list and does not follow later changes to ret.
        /// </summary>
        public static List<SPP_RESULTADOS2> retAux = ret.Where(a => a.NUM_ARVORE != null && a.NUM_FILA != null).ToList();
        /// <summary>
        /// Static, so every instance and every static method shares one list; each constructor
        /// swaps in a new ListView.
        /// </summary>
        public static ListView listaItens = new ListView
        {
            IsPullToRefreshEnabled = true
        };
        Label lbObjetivo = new Label()
        {
            TextColor = Color.White,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold
        };
        Label lbArea = new Label()
        {
            TextColor = Color.White,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };
        /// <summary>
        /// clear para inicializar os variaveis utiles do resultado page
        /// </summary>
        private void clear()
        {
            // The shared collections are cleared in place, so anything already bound to them sees
            // empty lists.
            retGrupo.Clear();
            ret.Clear();
            retAux.Clear();
            dominantesGrupo.Clear();
            isNeuralList = false;
        }

        /// <summary>
        /// Row cell bound to one SPP_RESULTADOS_LIST_GROUP; it shows GRUPO_EXIBICAO and
        /// NOMEITEMMEDICAO_TABULADO in the row's corListagem colour and offers add and remove
        /// context actions while the plot is not finalised.
        /// </summary>
        public class ItemResultado : ViewCell
        {
            MenuItem removeAction;
            MenuItem addAction;
            Label lbFila;
            Label lbFilaF;
            Label lbArvore;
            Label lbArvoreF;
            StackLayout layout;
            StackLayout layoutFila;
            StackLayout layoutArvore;

            public ItemResultado()
            {
                removeAction = new MenuItem
                {
                    Text = AppResources.remove,
                    IsDestructive = true,
                };
                addAction = new MenuItem
                {
                    Text = AppResources.add,
                    IsDestructive = true
                };
                lbFila = new Label
                {
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Margin = 5,
                    MinimumWidthRequest = 90
                };
                lbFilaF = new Label
                {
                    TextColor = Color.White
                };
                lbArvore = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    Margin = 5
                };
                lbArvoreF = new Label
                {
                    TextColor = Color.White
                };
                layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                layoutFila = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = 5
                };
                layoutArvore = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 5
                };

                // Binding "." hands the row's own group object to the click handler as
                // CommandParameter.
                removeAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                removeAction.Clicked += (sender, e) =>
                {
                    var res = (SPP_RESULTADOS_LIST_GROUP)((MenuItem)sender).CommandParameter;
                    // The first result with the same plot, measurement and GRUPO is the record
                    // removerResultado renumbers around.
                    var sp2 = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO == res.CD_MEDICAO && a.GRUPO == res.GRUPO).FirstOrDefault();
                    // The list row leaves the shown list and the database before removerResultado
                    // runs, since that method then shifts the remaining rows by number.
                    ResultadosPage.retGrupo.Remove(res);
                    App.Database.Delete<SPP_RESULTADOS_LIST_GROUP>(res.Id);
                    removerResultado(sp2);
                };
                addAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                addAction.Clicked += (sender, e) =>
                {
                    var res = (SPP_RESULTADOS_LIST_GROUP)((MenuItem)sender).CommandParameter;
                    // The first result with the same plot, measurement and GRUPO sets the insert
                    // position; the group row is passed along for the section mode.
                    var resAux = App.Database.Get<SPP_RESULTADOS2>().Where(a => a.CD_PARCELA == res.CD_PARCELA && a.CD_MEDICAO == res.CD_MEDICAO && a.GRUPO == res.GRUPO).FirstOrDefault();
                    adicionarResultado(resAux, res);
                };
                // Both actions are attached only when the plot's FLAG_FINALIZADO is not "S".
                if (App.Respondendo.PARCELA.FLAG_FINALIZADO != "S")
                {
                    ContextActions.Add(addAction);
                    ContextActions.Add(removeAction);
                }

                lbFila.SetBinding(Label.TextProperty, "GRUPO_EXIBICAO");
                lbFila.SetBinding(Label.TextColorProperty, "corListagem");
                lbFilaF.SetBinding(Label.TextColorProperty, "corListagem");
                lbArvore.SetBinding(Label.TextProperty, "NOMEITEMMEDICAO_TABULADO");
                lbArvore.SetBinding(Label.TextColorProperty, "corListagem");
                lbArvoreF.SetBinding(Label.TextColorProperty, "corListagem");


                layoutFila.Children.Add(lbFila);

                layoutArvore.Children.Add(lbArvore);

                layout.Children.Add(layoutFila);
                layout.Children.Add(layoutArvore);

                View = layout;
            }

            /// <summary>
            /// Hands the cell's binding context to its layout explicitly before the base handling,
            /// so the label bindings resolve against the row.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                View.BindingContext = BindingContext;
                base.OnBindingContextChanged();
            }
        }
    }
}
