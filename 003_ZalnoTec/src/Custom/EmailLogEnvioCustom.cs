/*
 * Builds and sends an HTML diagnostic e-mail that describes the app version, device and user,
 * followed by a table of result rows still waiting to be sent. SendEmail first reads the
 * enviarEmailLog flag from the first SPP_CONFIG_SISTEMA row. When that flag is off, it sends
 * nothing and reports true. Otherwise it joins getStyle, getTableConfig and
 * getTableDadosNaoEnviados into one document and hands it to EmailCustom.Send, together with the
 * optional attachment and a fixed recipient list. The header values come from local preferences
 * and the IAtualizador service, and the pending rows come from a SQL query on App.Database.
 */
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using ZalnoTec.Resx;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Text;

namespace ZalnoTec.Custom
{
    public static class EmailLogEnvioCustom
    {
        private const string destinatario = "mobile_log@empresa.example";
        private const string assunto = "Log do Aplicativo de Inventário";
        /// <summary>
        /// When logging is enabled it returns EmailCustom.Send's result, or false after an
        /// exception. It returns true when the flag is off, so a true result does not by itself
        /// mean a message was sent.
        /// </summary>
        public static bool SendEmail(Attachment attachment = null)
        {
            if (flagSendEmail())
            {
                List<String> EMAILLIST = new List<String>(){
                    "usuario1@cliente.example",
                    "usuario2@cliente.example",
                    "usuario3@cliente.example"
                };
                try
                {
                    // The style goes in the head. The config table comes first, then two line
                    // breaks, then the pending-data section. Each part is trimmed on its own, and
                    // the whole body is trimmed again before sending.
                    var body = "<html><head>" + getStyle() + "</head><body>" + getTableConfig() + "<br /><br />" + getTableDadosNaoEnviados() + "</body></html>";
                    return EmailCustom.Send(destinatario, assunto, body.Trim(), true, attachment, EMAILLIST);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // Any failure while building or sending shows its message to the user
                    // and gives false.
                    App.Navegador.DisplayAlert(AppResources.erro, e.Message, AppResources.ok);
                }
                return false;
            }
            return true;
        }

        private static string getTableConfig()
        {
            // Each preference defaults to an empty string. The null-conditional calls give null if
            // the service lookup returns null, and either value prints as an empty cell in the
            // HTML.
            var iPreferenciasLocais = DependencyService.Get<iPreferenciasLocais>();
            var DEV_NAME = iPreferenciasLocais?.obtemPreferencia("DEV_NAME", "");
            var DEV_SERIAL = iPreferenciasLocais?.obtemPreferencia("DEV_SERIAL_IMEI", "");
            var serverURL = iPreferenciasLocais?.obtemPreferencia("serverURL", "");
            var CD_EMPR = iPreferenciasLocais?.obtemPreferencia("CD_EMPR", "");
            var CD_USUARIO = iPreferenciasLocais?.obtemPreferencia("CD_USUARIO", "");
            var USUARIO = App.usuarioLogado.dcrLogin;
            // Unlike the preferences, this service is used without a null check. As with
            // App.usuarioLogado above, any exception raised here reaches SendEmail's catch and
            // shows the alert.
            var iAtualizador = DependencyService.Get<IAtualizador>();
            var VERDCR = iAtualizador.GetDcrVersion();
            var VERNUM = (iAtualizador.GetNumberVersion()).ToString();
            var DataHora = DateTime.Now;
            // Device-local time in day/month/year order with a 24-hour clock, no seconds and no
            // time zone.
            var DATAINICIO = DataHora.ToString("dd/MM/yyyy HH:mm");
            // In this verbatim interpolated string, doubled quotes produce the attribute quotes.
            // The leading newline and indentation are removed by the Trim below.
            string table = $@"
                <div class=""title"">Log de Envio do Aplicativo Mobile Inventário</div>
                <div class=""subtitile"">Data e Hora no Dispositivo: {DATAINICIO}</div>
                <table class=""table"" cellspacing=""0"">
                    <tr>
                        <th>Versão App</th>
                        <td>{VERDCR} - {VERNUM}</td>
                    </tr>
                    <tr>
                        <th>Hub URL</th>
                        <td>{serverURL}</td>
                    </tr>
                    <tr>
                        <th>Cod. Empresa</th>
                        <td>{CD_EMPR}</td>
                    </tr>
                    <tr>
                        <th>Device Name</th>
                        <td>{DEV_NAME}</td>
                    </tr>
                    <tr>
                        <th>Device Serial</th>
                        <td>{DEV_SERIAL}</td>
                    </tr>
                    <tr>
                        <th>Usuário</th>
                        <td>{CD_USUARIO} - {USUARIO}</td>
                    </tr>
            </table>";
            return table.Trim();
        }

        /// <summary>
        /// The UG code is taken only from the first row, and is left blank when no row is pending.
        /// </summary>
        private static string getTableDadosNaoEnviados()
        {
            // If the query fails, getListNaoEnviados gives null and the ForEach call throws. That
            // exception then reaches SendEmail's catch.
            var dados = getListNaoEnviados();
            StringBuilder rows = new StringBuilder();
            // Each row becomes one <tr> of five cells, in the query's order: by CD_MEDICAO, then
            // NRO_PARCELA.
            dados.ForEach(r =>
            {
                rows.Append($@"<tr>");
                rows.Append($@"<td>{r.CD_MEDICAO.ToString()}</td>");
                rows.Append($@"<td>{r.ID_REGIAO}</td>");
                rows.Append($@"<td>{r.ID_PROJETO}</td>");
                rows.Append($@"<td>{r.CD_TALHAO}</td>");
                rows.Append($@"<td>{r.NRO_PARCELA}</td>");
                rows.Append($@"</tr>");
            });
            // The total counts the same list that produced the rows, e.g. three pending rows give
            // a three-row table and "Total: 3".
            string table = $@"
                <div class=""title"">Dados Solicitados Para Envio no HUB</div>
                <div>Cód. UG: { dados.FirstOrDefault()?.CD_UNIDADE_GESTAO.ToString()}
                    <table class=""table-dados"" cellspacing=""0"">
                        <tr>
                            <th>cd_medicao</th>
                            <th>id_regiao</th>
                            <th>id_projeto</th>
                            <th>cd_talhao</th>
                            <th>nro_parcela</th>
                        </tr>
                        {rows.ToString()}
                    </table>
                    <b>Total: {dados.Count().ToString()}</b>
                    <br/>";
            return table.Trim();
        }

        /// <summary>
        /// The string has the $ prefix but nothing is interpolated. Each doubled brace is emitted
        /// as a single literal CSS brace.
        /// </summary>
        private static string getStyle()
        {
            var style = $@"<style>
                    body {{
                        font-family: Arial, Helvetica, sans-serif !important;
                    }}
                    .table {{
                        width: 500px !important;
                        border: 1px solid black !important;
                        padding: 10px !important;
                    }}
                    tr {{
                        padding: 0 !important;
                        margin: 0 !important;
                    }}
                    td,
                    th {{
                        text-align: left !important;
                        width: 0.1% !important;
                        padding-left: 10px !important;
                        padding-right: 20px !important;
                        margin: 0 !important;
                    }}
                    td {{
                        font-weight: bold !important;
                        width: 0.1% !important;
                        white-space: nowrap !important
                    }}
                    th {{
                        color: #039BE5 !important;
                    }}
                    .table-dados {{
                        text-align: center !important;
                        width: 500px !important;
                        border: 1px solid black !important;
                        padding: 10px !important;
                    }}
                    .table-dados td {{
                        text-align: center !important;
                    }}
                    .title {{
                        color: #039BE5 !important;
                        font-size: 16px !important;
                        font-weight: bold !important;
                    }}
                    .subtitile {{
                        font-size: 14px !important;
                        margin-bottom: 10px !important;
                        margin-top: 4px !important;
                    }}
                    </style>";
            return style.Trim();
        }
        /// <summary>
        /// A row counts as pending when FLAG_ENVIADO is null or 'N' and FINALIZADO equals
        /// STATUS_APONTAMENTO.finalizado. DISTINCT collapses repeated rows the LEFT JOIN can
        /// produce. On any exception this returns null instead of throwing.
        /// </summary>
        private static List<SPP_RESULTADOS2> getListNaoEnviados()
        {
            try
            {
                string SQL1 = @"SELECT DISTINCT
                                 a.CD_MEDICAO,
                                 a.ID_REGIAO,
                                 a.ID_PROJETO,
                                 a.CD_TALHAO,
                                 a.NRO_PARCELA,
                                 a.CD_UNIDADE_GESTAO
                            FROM 
                                SPP_RESULTADOS2 a
                                LEFT JOIN SPP_MEDICOES_PARCELAS b ON
                                     a.CD_MEDICAO_PARCELA = b.CD_MEDICAO_PARCELA
                            WHERE
                                (a.FLAG_ENVIADO IS NULL OR a.FLAG_ENVIADO = 'N') AND
                                a.FINALIZADO = {0}
                           ORDER BY
                                 a.CD_MEDICAO,
                                 a.NRO_PARCELA";
                // string.Format places the text of STATUS_APONTAMENTO.finalizado where {0} stands;
                // that placeholder is the only brace pair in the SQL.
                SQL1 = string.Format(SQL1, STATUS_APONTAMENTO.finalizado);
                return App.Database.ExecuteEscalar<SPP_RESULTADOS2>(SQL1).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Any exception turns into false, meaning logging is off. This includes an empty config
        /// table, where FirstOrDefault yields null and reading enviarEmailLog throws.
        /// </summary>
        private static bool flagSendEmail()
        {
            try
            {
                return App.Database.Get<Model.SPP_CONFIG_SISTEMA>()
                    .FirstOrDefault().enviarEmailLog;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return false;
        }
    }
}
