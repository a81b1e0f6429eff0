/*
 * Talks to a remote SOAP hub from Android and reports every outcome through public events. The
 * assembly attribute registers the class with the Xamarin.Forms dependency service.
 * configureDevice stores the device name and company code, then registerDevice sends the
 * registration. registroCompleto parses the reply, saves the logo and at once starts getUsers,
 * whose reply becomes a user list that is written to a file. gerarBancoOs downloads a base64
 * SQLite database and overwrites data.sqlite, getOS fetches work orders and enviarDados posts a
 * bulletin with its images. getUsers, gerarBancoOs, getOS and enviarDados share one SyncCompleted
 * event and detach every handler before attaching their own, so each such call should finish
 * before the next starts, or the earlier reply reaches the newer handler.
 */
using Android.App;
using Android.Util;
using ZalnoTec.Custom;
using ZalnoTec.Dependencias;
using ZalnoTec.Droid;
using ZalnoTec.Droid.wsHub;
using ZalnoTec.WS;
using ZalnoTec.Resx;
using Plugin.DeviceInfo;
using System;
using System.Xml;
using Xamarin.Forms;
using System.Collections.Generic;
using Android.Telephony;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.WebServiceAndroid))]
namespace ZalnoTec.Droid
{
    /// <summary>
    /// Callers must subscribe to the events before calling an operation, because results arrive
    /// only through them and a null event is skipped silently.
    /// </summary>
    public class WebServiceAndroid : iWSHub
    {
        #region Eventos
        /// <summary>
        /// Senders and arguments vary by event. onRegistroCompleted and onOSCompleted pass null
        /// with a ConfigArgs. onGetUserCompleted and onPostResultadoCompleted pass this with a
        /// ConfigArgs. onGetUserError and onConfigurationError pass the exception with null.
        /// onPostResultadoError passes the exception with a ConfigArgs. Both onGerarBancoOs events
        /// pass the service event args as sender and null as args.
        /// </summary>
        public event EventHandler onConfigurationSucceded;
        public event EventHandler onConfigurationError;
        public event EventHandler onGerarBancoOsErroronGetUserError;
        public event EventHandler onGetUserCompleted;
        public event EventHandler onPostResultadoCompleted;
        public event EventHandler onRegistroCompleted;
        public event EventHandler onOSCompleted;
        public event EventHandler onGerarBancoOsCompleted;
        public event EventHandler onGerarBancoOsError;
        public event EventHandler onGetUserError;
        public event EventHandler onPostResultadoError;

        #endregion

        #region Atributos/Construtor
        /// <summary>
        /// Service client whose Url and Timeout are set once in the constructor; its completion
        /// events are routed to the handlers below.
        /// </summary>
        WS_DratevikHub ws;
        /// <summary>
        /// Set by configureDevice and sent by registerDevice on every registration attempt.
        /// </summary>
        string nomeDispositivo;
        int cdEmpresa;
        /// <summary>
        /// Built in registerDevice and copied into the RegistroHUB created by registroCompleto.
        /// </summary>
        string deviceSerial;
        /// <summary>
        /// Holds the last RegistroHUB given to getUsers or gerarBancoOs; getUserComplete returns it
        /// in its ConfigArgs.
        /// </summary>
        RegistroHUB dados;
        /// <summary>
        /// Used to parse numbers with '.' as the decimal separator whatever the device locale, so
        /// "12.5" reads as 12.5 even where the locale writes 12,5.
        /// </summary>
        System.Globalization.CultureInfo usCulture = new System.Globalization.CultureInfo("en-US");
        public WebServiceAndroid()
        {
            ws = new WS_DratevikHub();
            // The URL is fixed at construction from Constantes.SERVER_URL_VALUE; atualizaUrl must
            // be called to pick up a later change.
            ws.Url = Constantes.SERVER_URL_VALUE + "/WS_DratevikHub/WS_DratevikHub.asmx";
            ws.Timeout = Constantes.timeout;

            // Only the registration reply is wired here, once; SyncCompleted handlers are attached
            // per call because several operations share that event.
            ws.RegisterDeviceCompleted += registroCompleto;

            
        }
        #endregion
        #region Registrar-se na configuração
        /// <summary>
        /// Starts the registration chain: the stored values are read by registerDevice and again in
        /// registroCompleto.
        /// </summary>
        public void configureDevice(string nomeDispositivo, int cdEmpresa)
        {

            this.nomeDispositivo = nomeDispositivo;
            this.cdEmpresa = cdEmpresa;
            registerDevice();
        }

        /// <summary>
        /// Any failure, including a missing deviceID, LogoCompany or regKeyERP element (the indexer
        /// gives null, then InnerText throws), ends in onConfigurationError. The user request is
        /// started before onRegistroCompleted is raised.
        /// </summary>
        void registroCompleto(object sender, RegisterDeviceCompletedEventArgs args)
        {
            try
            {
                if (args.Error != null)
                {

                    throw args.Error;
                }
                System.Xml.XmlNode xml = args.Result;

                RegistroHUB reg = new RegistroHUB();

                reg.deviceID = xml["deviceID"].InnerText;
                reg.deviceSerial = this.deviceSerial;
                reg.logo = xml["LogoCompany"].InnerText;
                reg.regKeyERP = xml["regKeyERP"].InnerText;
                reg.cdEmpresa = cdEmpresa;

                // Runs before getUsers, so an invalid base64 logo throws here and the user list is
                // never requested.
                salvaImageLogo(xml["LogoCompany"]);

                getUsers(reg);

                if (onRegistroCompleted != null)
                {
                    ConfigArgs ret = new ConfigArgs();
                    ret.dados = reg;
                    onRegistroCompleted(null, ret);

                }


            }
            catch (Exception ex)
            {
                if (onConfigurationError != null)
                {
                    onConfigurationError(ex, null);
                }


            }
        }

        /// <summary>
        /// IsEmpty is true only for a self-closing element such as &lt;LogoCompany/&gt;, and then
        /// an empty path is stored. Otherwise the decoded bytes overwrite logo.png in the Personal
        /// folder. URL_IMAGE is written in both cases, so a previous logo path is cleared when none
        /// is sent.
        /// </summary>
        private void salvaImageLogo(XmlElement base64Image)
        {
            string caminhoLogo;
            if (base64Image.IsEmpty)
            {
                caminhoLogo = "";
            }
            else
            {
                caminhoLogo = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                caminhoLogo = System.IO.Path.Combine(caminhoLogo, "logo.png");

                System.IO.File.WriteAllBytes(caminhoLogo, Convert.FromBase64String(base64Image.InnerXml));
            }

            PreferencesAndroid pref = new PreferencesAndroid();

            pref.salvaPreferencia("URL_IMAGE", caminhoLogo);

        }

        #endregion
        #region Busca Usuarios 

        /// <summary>
        /// Sends the user query built from dados; the reply is handled by getUserComplete.
        /// </summary>
        public void getUsers(RegistroHUB dados)
        {
            XmlNode xmlBase = ZalnoTec.Droid.Util.createXmlParametersSync(dados, "DsFields", "getUserDataIfl");

            // Detaching first makes getUserComplete the only SyncCompleted handler, so the reply
            // is not also parsed by another operation's handler.
            resetHandlers();
            ws.SyncCompleted += getUserComplete;
            ws.SyncAsync(xmlBase);

            this.dados = dados;
        }

        
        #endregion
        #region  Atualizar banco de dados

        /// <summary>
        /// Asks the hub to build a database for dados; gerarBancoOsCompleted writes it over the
        /// local file.
        /// </summary>
        public void gerarBancoOs(RegistroHUB dados)
        {
            XmlNode gerarHubXml = ZalnoTec.Droid.Util.createXmlParametersSync(dados, "DsFields", "gerarBancoOsIfl");
            resetHandlers();
            ws.SyncCompleted += gerarBancoOsCompleted;
            ws.SyncAsync(gerarHubXml);

            this.dados = dados;


        }
        //AÇÃO PARA CASO DIPOSITIVO NÃO ESTEJA LIBERADO.
        private void haveAccess(String teste)
        {
            if (teste.Contains("nao.liberado"))
            {
                throw new Exception("Dispositivo não liberado");
            }
        }

        /// <summary>
        /// Gives three outcomes. A root whose name contains "Exception" throws with its text. A
        /// root with an rdGerarBancoOsIflResult child returns the decoded bytes. Any other reply
        /// returns null. Exceptions are logged to the console and rethrown to the caller.
        /// </summary>
        private byte[] ConverteXmlParaBancoSqlite(XmlNode bancoXmlNode)
        {
            try
            {
                if (!bancoXmlNode.Name.Contains("Exception"))
                {
                    if (bancoXmlNode["rdGerarBancoOsIflResult"] != null)
                    {
                        return Convert.FromBase64String(bancoXmlNode["rdGerarBancoOsIflResult"].InnerText);
                    }
                }
                else
                {
                    throw new Exception(bancoXmlNode.InnerText);
                }
                // A null result makes gerarBancoOsCompleted skip both the file write and every
                // event.
                return null;



            }

            catch (Exception ex)
            {


                Console.WriteLine(ex.StackTrace);
                Console.WriteLine(ex.Message);
                throw ex;


            }

        }

        //AÇÃO PARA SUBSTITUIR O ARQUIVO DATA.SQLITE QUE EXISTIR COM O BANCO DEVOLVIDO DO HUB.
        private void SubstituiBancoDeDados(byte[] bancoSqlite)
        {
           
            string filePath;
            string caminho;

            // Writes into the same Personal folder that holds logo.png.
            caminho = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            filePath = "data.sqlite";

            // FileMode.Create truncates an existing data.sqlite, so the old database is fully
            // replaced rather than partly overwritten.
            System.IO.FileStream fs = System.IO.File.Open(System.IO.Path.Combine(caminho, filePath), System.IO.FileMode.Create);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
            bw.Write(bancoSqlite);
            bw.Flush();
            bw.Close();

        }
        /// <summary>
        /// Steps run in order: access check, decode, file replacement, then
        /// onGerarBancoOsCompleted. The completion event is raised only after the new file is
        /// written.
        /// </summary>
        private void gerarBancoOsCompleted(object sender, ZalnoTec.Droid.wsHub.SyncCompletedEventArgs args)
        {
            try
            {

                if (args.Error != null)
                {
                    throw args.Error;
                }
                

                System.Xml.XmlNode xml = args.Result;

                // A reply marked as not released throws before anything is decoded, so the
                // existing database is kept.
                haveAccess(xml.InnerText);


                byte[] bancoDevolvido;
                bancoDevolvido = ConverteXmlParaBancoSqlite(xml);


                // When the reply had no database element, neither the completed nor the error
                // event fires.
                if (bancoDevolvido != null)
                {
                    SubstituiBancoDeDados(bancoDevolvido);
                    if (onGerarBancoOsCompleted != null)
                    {

                        onGerarBancoOsCompleted(args, null);

                    }
                }





            }
            catch (Exception)
            {
               
                    // Every failure, from the transport, the access check, decoding or file
                    // writing, is reported here; the exception itself is not passed on.
                    if (onGerarBancoOsError != null)
                    {

                        onGerarBancoOsError(args, null);

                    }
                
            }

        }
        /// <summary>
        /// Builds one USUARIO per SEG_USUARIO child of the reply root, saves the list to a file and
        /// raises onGetUserCompleted.
        /// </summary>
        private void getUserComplete(object sender, SyncCompletedEventArgs args)
        {
            try
            {

                if (args.Error != null)
                {
                    // The transport error is logged under the "Analytics" tag before being
                    // rethrown into the catch below.
                    Log.Error("Analytics", args.Error.Message);
                    throw args.Error;
                }
                System.Xml.XmlNode xml = args.Result;

                haveAccess(xml.InnerText);

                // The relative XPath matches only direct children of the reply root, not deeper
                // descendants.
                XmlNodeList listaUsuarios = xml.SelectNodes("SEG_USUARIO");

                List<USUARIO> usuarios = new List<USUARIO>();

                foreach (XmlNode item in listaUsuarios)
                {
                    if (item.NodeType != XmlNodeType.Comment)
                    {

                        USUARIO us = new USUARIO();

                        // CD_USUARIO, DCR_USUARIO, DCR_LOGIN, DCR_EMAIL and CD_LANGUAGE are
                        // required: a missing one or a non-numeric CD_USUARIO throws, and
                        // onGetUserError fires with no partial list. DCR_SENHA alone may be absent
                        // and then stays null.
                        us.cdUsuario = Convert.ToInt32(item["CD_USUARIO"].InnerText);
                        us.dcrUsuario = item["DCR_USUARIO"].InnerText;
                        us.dcrLogin = item["DCR_LOGIN"].InnerText;
                        us.dcrSenha = item["DCR_SENHA"]?.InnerText;
                        us.dcrEmail = item["DCR_EMAIL"].InnerText;
                        us.cdLanguage = item["CD_LANGUAGE"].InnerText;

                        usuarios.Add(us);
                    }
                }

                // The list is written to the file only when someone subscribes to
                // onGetUserCompleted, and it is written before the event is raised.
                if (onGetUserCompleted != null)
                {

                    ConfigArgs ret = new ConfigArgs();

                    ret.usuarios = usuarios;
                    ret.dados = this.dados;
                    ControleArquivoAndroid arq = new ControleArquivoAndroid();
                    arq.salvaUsuariosEmArquivo(usuarios);
                    onGetUserCompleted(this, ret);


                }


            }
            catch (Exception ex)
            {
                if (onGetUserError != null)
                {
                    onGetUserError(ex, null);
                }
            }

        }
        #endregion

        #region Registro Dispositivos
        /// <summary>
        /// The serial is the plugin's device Id plus the "_IFL01" suffix, for example "abc" becomes
        /// "abc_IFL01". When no TelephonyManager is available, an empty serial is sent. The reply
        /// arrives in registroCompleto.
        /// </summary>
        public void registerDevice()
        {
            TelephonyManager info = TelephonyManager.FromContext(global::Android.App.Application.Context);

            this.deviceSerial = "";
            if (info != null)
            {
                this.deviceSerial = CrossDeviceInfo.Current.Id + "_IFL01";
            }

            // The application version code is sent as a string, from getApkVersion with its
            // default argument.
            ws.RegisterDeviceAsync(nomeDispositivo, deviceSerial, cdEmpresa, "IFL01", getApkVersion());
        }
        #endregion

        #region Verifica Conexão
        /// <summary>
        /// With no active network the result is false rather than an exception; otherwise it is the
        /// active network's IsConnected state.
        /// </summary>
        public bool isConnected()
        {
            Android.Net.ConnectivityManager connectivityManager;
            Android.Net.NetworkInfo activeConnection;
            connectivityManager = (Android.Net.ConnectivityManager)global::Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
            activeConnection = connectivityManager.ActiveNetworkInfo;

            if (activeConnection == null)
            {
                return false;
            }
            return activeConnection.IsConnected;
        }
        #endregion

        #region Pegar versão do aparelho
        /// <summary>
        /// By default this returns the numeric VersionCode as text, for example 42 gives "42".
        /// Passing true returns the VersionName string instead.
        /// </summary>
        public string getApkVersion(bool versionName = false)
        {
            global::Android.Content.Context context = global::Android.App.Application.Context;
            global::Android.Content.PM.PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, global::Android.Content.PM.PackageInfoFlags.Activities);

            if (versionName)
            {
                return info.VersionName;

            }
            else
            {
                return info.VersionCode.ToString();

            }

        }
        #endregion

        #region WSGETOS
        /// <summary>
        /// Unlike getUsers, this does not store dados; getOSComplete returns only the work orders.
        /// </summary>
        public void getOS(RegistroHUB dados)
        {
            XmlNode xmlBase = ZalnoTec.Droid.Util.createXmlParametersSync(dados, "DsGetOS", "ordemServicoIfl");
            resetHandlers();
            ws.SyncCompleted += getOSComplete;
            ws.SyncAsync(xmlBase);

        }


        //AÇÃO QUE SERÁ EXECUTADA NO CASO DE AON SINCRONISMO.
        public void getOSComplete(object sender, SyncCompletedEventArgs args)
        {
            try
            {

                if (args.Error != null)
                {
                    throw args.Error;
                }

                System.Xml.XmlElement xml = args.Result as System.Xml.XmlElement;

                XmlNodeList listaOperacoes = xml.SelectNodes("ordServIfl");

                List<OS> operacoes = new List<OS>();

                foreach (XmlNode item in listaOperacoes)
                {
                    if (item.NodeType != XmlNodeType.Comment)
                    {
                        OS operacao = new OS();

                        // cdOrdemServ, cdProgramMedicao, dataPrevista and dcrProgramMedicao are
                        // required, and a missing or unparsable one aborts the whole list.
                        // dataPrevista is parsed with the device's current culture, not usCulture.
                        operacao.cdOrdemServ = Convert.ToInt32(item["cdOrdemServ"].InnerText);
                        operacao.flagOrigemOs = item["flagOrigemOs"]?.InnerText;
                        operacao.cdProgramMedicao = Convert.ToInt32(item["cdProgramMedicao"].InnerText);
                        operacao.dataPrevista = Convert.ToDateTime(item["dataPrevista"].InnerText);
                        operacao.dcrProgramMedicao = item["dcrProgramMedicao"].InnerText;
                        // Absent counts default to 0, and present ones are parsed with '.'
                        // decimals, so "3.5" gives 3.5.
                        operacao.numParcelasMed = item["numParcelasMed"] != null ? Convert.ToDouble(item["numParcelasMed"].InnerText, usCulture) : 0;
                        operacao.numParcelasPrev = item["numParcelasPrev"] != null ? Convert.ToDouble(item["numParcelasPrev"].InnerText, usCulture) : 0;
                        operacao.nomFornecedor = item["nomFornecedor"]?.InnerText;
                        // Absent optional texts get different defaults: the literal text "null"
                        // here, null for the ?. fields, and an empty string for dcrOrdemServ and
                        // CdProcesso.
                        operacao.abrevUnidadeGestao = item["AbrevUnidadeGestao"] == null ? "null" : item["AbrevUnidadeGestao"].InnerText;
                        operacao.FlagQualidade = item["FlagQualidade"]?.InnerText;
                        operacao.AbrevProcesso = item["AbrevProcesso"]?.InnerText;
                        operacao.MapKeyNorbebex = item["MapKeyNorbebex"]?.InnerText;
                        operacao.DcrOrdemServico = item["DcrOrdemServico"]?.InnerText;
                        operacao.dcrOrdemServ = item["dcrOrdemServ"] != null ? item["dcrOrdemServ"].InnerText : "";
                        operacao.CdProcesso = item["CdProcesso"] != null ? item["CdProcesso"].InnerText : "";
                        // When ListaUnidadeOperacional is absent, a fixed default string is
                        // stored.
                        operacao.UnidadeOperacional = item["ListaUnidadeOperacional"] == null ? "norbebex_analytics_17" : item["ListaUnidadeOperacional"].InnerText; 
                        // The value is parsed as a double first so decimal text is accepted: "7.0"
                        // gives 7. Convert.ToInt32(double) rounds half to even, so "2.5" gives 2
                        // and "3.5" gives 4.
                        operacao.CdUnidadeGestao = item["CdUnidadeGestao"]== null ? 0 : Convert.ToInt32(Convert.ToDouble(item["CdUnidadeGestao"].InnerText, usCulture));

                        operacoes.Add(operacao);
                    }
                }

                if (onOSCompleted != null)
                {

                    ConfigArgs ret = new ConfigArgs();

                    ret.operacoes = operacoes;

                    onOSCompleted(null, ret);

                }


            }
            catch (Exception ex)
            {
                if (onGetUserError != null)
                {
                    onGetUserError(ex, null);
                }
            }

        }
        #endregion

        #region Reset handlers

        /// <summary>
        /// Drops every subscriber of the chosen event at once; a value not listed in the switch is
        /// ignored.
        /// </summary>
        public void resetHandlers(WSHandler item)
        {
            switch (item)
            {
                case ZalnoTec.Dependencias.WSHandler.onOSCompleted:
                    this.onOSCompleted = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onGetUserError:
                    this.onGetUserError = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onGetUserCompleted:
                    this.onGetUserCompleted = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onGerarBancoOsError:
                    this.onGerarBancoOsError = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onConfigurationError:
                    this.onConfigurationError = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onGerarBancoOsCompleted:
                    this.onGerarBancoOsCompleted = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onConfigurationSucceded:
                    this.onConfigurationSucceded = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onPostResultadoCompleted:
                    this.onPostResultadoCompleted = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onRegistroCompleted:
                    this.onRegistroCompleted = null;
                    break;
                case ZalnoTec.Dependencias.WSHandler.onPostResultadoError:
                    this.onPostResultadoError = null;
                    break;
                default:
                    break;
            }

        }
        #endregion



        #region Montar xml resultado
        /// <summary>
        /// Builds a single element named sCHAVE whose text is CD_CHAVE and whose type attribute
        /// holds its full CLR type name, for example an int 5 gives &lt;X
        /// type="System.Int32"&gt;5&lt;/X&gt;. The element belongs to a new XmlDocument, so it must
        /// be imported before it can be added to another document.
        /// </summary>
        public System.Xml.XmlElement geraResultadoXML(ResultadoXML obj, String sCHAVE)
        {
            System.Xml.XmlDocument d = new XmlDocument();
            Type dadoTipo;
            System.Xml.XmlElement child;


            child = d.CreateElement(sCHAVE);
            child.InnerText = obj.CD_CHAVE.ToString();

            dadoTipo = obj.CD_CHAVE.GetType();

            XmlAttribute attr = d.CreateAttribute("type");
            attr.Value = dadoTipo.ToString();

            child.Attributes.Append(attr);
            return (System.Xml.XmlElement)child;
        }
        #endregion

        #region Enviar Resultado - Projeto de Qualidade
        //AÇÃO CRIADA PARA ENVIAR RESULTADO DE UM UNICO BOLETIM.
        public void enviarDados(RegistroHUB dados)
        {
            try
            {
                XmlDocument d = new XmlDocument();
                // The declaration is added before the root, since an XML declaration has to come
                // first in the document.
                d.AppendChild(d.CreateXmlDeclaration("1.0", "UTF-8", null));
                string FileContent = ZalnoTec.Droid.Util.RetornaString(dados.FileContent);


                ElementoXML fileElemenet = new ElementoXML("FileContent", ZalnoTec.Droid.Util.RetornaString(dados.FileContent), FileContent.GetType());

                XmlNode postXml = ZalnoTec.Droid.Util.createXmlParametersSync(d, dados, "DsEnviarBoletim", "postBoletimIfl", fileElemenet);

                foreach (ImagemXML imagem in dados.SPP_IMPORTACAO_HUB_IMG)
                {
                    List<ElementoXML> props = new List<ElementoXML>();

                    // The Id element takes its type from ID_PROJETO_IMG, not from Id itself.
                    props.Add(new ElementoXML("Id", imagem.Id.ToString(), imagem.ID_PROJETO_IMG.GetType()));
                    props.Add(new ElementoXML("NRO_PARCELA", ZalnoTec.Droid.Util.RetornaString(imagem.NRO_PARCELA_IMG), ZalnoTec.Droid.Util.RetornaString(imagem.NRO_PARCELA_IMG).GetType()));
                    // A zero code is sent as empty text instead of "0", as are CD_PARCELA and
                    // CD_MEDICAO_PLANTIO below.
                    props.Add(new ElementoXML("CD_OBJETIVO_MEDICAO", imagem.CD_OBJETIVO_MEDICAO_IMG == 0 ? "" : imagem.CD_OBJETIVO_MEDICAO_IMG.ToString(), imagem.CD_OBJETIVO_MEDICAO_IMG.GetType()));
                    props.Add(new ElementoXML("ID_REGIAO", imagem.ID_REGIAO_IMG.ToString(), imagem.ID_REGIAO_IMG.GetType()));
                    props.Add(new ElementoXML("CD_TALHAO", imagem.CD_TALHAO_IMG.ToString(), imagem.CD_TALHAO_IMG.GetType()));
                    props.Add(new ElementoXML("ID_PROJETO", imagem.ID_PROJETO_IMG.ToString(), imagem.ID_PROJETO_IMG.GetType()));
                    props.Add(new ElementoXML("CD_PARCELA", imagem.CD_PARCELA_IMG == 0 ? "" : imagem.CD_PARCELA_IMG.ToString(), imagem.CD_PARCELA_IMG.GetType()));
                    props.Add(new ElementoXML("CD_MEDICAO_PLANTIO", imagem.CD_MEDICAO_PLANTIO_IMG == 0 ? "" : imagem.CD_MEDICAO_PLANTIO_IMG.ToString(), imagem.CD_MEDICAO_PLANTIO_IMG.GetType()));
                    // The whole image file at the stored path is read into memory and sent inline
                    // as base64.
                    var b = Convert.ToBase64String(System.IO.File.ReadAllBytes(imagem.IMAGEM));
                    props.Add(new ElementoXML("IMAGEM", b, b.GetType()));

                    XmlNode guarda = ZalnoTec.Droid.Util.getDadosFromElementos(d, "SPP_IMPORTACAO_HUB_IMG", props);

                    postXml.AppendChild(guarda);

                }

                // The root is attached only after all image children are added, so the emailed XML
                // and the posted document hold the same complete content.
                d.AppendChild(postXml);

                resetHandlers();
                // When SendEmail returns false, no request is made and no event fires.
                if (EmailLogEnvioCustom.SendEmail(System.Net.Mail.Attachment.CreateAttachmentFromString(d.InnerXml, new System.Net.Mime.ContentType("text/xml"))))
                {
                    ws.SyncCompleted += postResultado;
                    // dados travels as the user state and comes back in postResultado through
                    // args.UserState.
                    ws.SyncAsync(d, dados);
                }

            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
                if (onPostResultadoError != null)
                {
                    onPostResultadoError(ex, new ConfigArgs { ok = false, message = AppResources.hubError + " : " + ex.Message });
                }

            }

        }

        //AÇÃO QUE SERÁ EXECUTADA CASO SUCESSO NO SINCRONISMO.
        private void postResultado(object sender, SyncCompletedEventArgs args)
        {
            // A transport error, a root element named exactly "Exception" or the not-released
            // marker all become onPostResultadoError with a ConfigArgs message.
            try
            {
                if (args.Error != null)
                {
                    throw args.Error;
                }

                if (args.Result.Name == "Exception")
                {
                    throw new Exception(args.Result.InnerText);
                }
                System.Xml.XmlNode xml = args.Result;

                haveAccess(xml.InnerText);

                if (onPostResultadoCompleted != null)
                {

                    ConfigArgs ret = new ConfigArgs();

                    // This cast relies on enviarDados having passed a RegistroHUB as the user
                    // state.
                    ret.dados = (RegistroHUB)args.UserState;
                    ControleArquivoAndroid arq = new ControleArquivoAndroid();

                    onPostResultadoCompleted(this, ret);

                }


            }
            catch (Exception ex)
            {
                // The message joins the localized hub error text and the exception message, for
                // example "<hubError> : Timeout".
                string mensagem = AppResources.hubError + " : " + ex.Message;

                ConfigArgs ret = new ConfigArgs();
                ret.ok = false;
                ret.message = mensagem;

                if (onPostResultadoError != null)
                {
                    onPostResultadoError(ex, ret);
                }
            }

        }




        #endregion




        //Editado 20.06.18 atualização da url do hub..
        public void atualizaUrl()
        {
            ws.Url = Constantes.SERVER_URL_VALUE + "/WS_DratevikHub/WS_DratevikHub.asmx";
        }


        /// <summary>
        /// Removing a handler that was never attached does nothing, so this can run before any
        /// operation. RegisterDeviceCompleted is left untouched.
        /// </summary>
        public void resetHandlers()
        {
            ws.SyncCompleted -= getUserComplete;
            ws.SyncCompleted -= gerarBancoOsCompleted;
            ws.SyncCompleted -= getOSComplete;
            ws.SyncCompleted -= postResultado;
        }
    }
}
