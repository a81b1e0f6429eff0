/*
 * Data-transfer types for the sync web service. ConfigArgs is an event payload that carries the
 * users, service orders and device record, plus an ok flag and a message. RegistroHUB describes
 * the device and holds the result and image lists to send; createFromPreferenciasLocais fills its
 * identity fields from stored local preferences and the logged-in user. USUARIO and OS are data
 * contracts whose DataMember properties are serialized. OS also has unserialized display
 * properties that a list view can bind to, including the selection state.
 */
using ZalnoTec.Dependencias;
using ZalnoTec.Model;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace ZalnoTec.WS
{
    public class ConfigArgs : EventArgs
    {
        public List<USUARIO> usuarios;
        public List<OS> operacoes;
        public RegistroHUB dados;
        /// <summary>
        /// Starts true and the message empty, so a handler sees success unless a producer sets
        /// both.
        /// </summary>
        public bool ok = true;
        public string message = "";
    }
    public class RegistroHUB {
        public string deviceSerial;
        public int UserCode { get; set; }
        public string deviceID { get; set; }
        public int CD_FORNECEDOR { get; set; }
        public string regKeyERP { get; set; }
        public string logo { get; set; }
        public int cdEmpresa { get; set; }
        public string OSCode { get; set; }
        public string ManagementUnit { get; set; }
        public string FlagQualidade { get; set; }
        public int CompanyCode { get; set; }
        public string SerialNumber { get; set; }
        
        public List<ResultadoXML> SPP_IMPORTACAO_HUB_TEMP { get; set;}     
        public List<ImagemXML> SPP_IMPORTACAO_HUB_IMG { get; set; }
        /// <summary>
        /// Builds the device record from local preferences at call time; the lists come from the
        /// constructor and start empty.
        /// </summary>
        public static RegistroHUB createFromPreferenciasLocais()
        {
            iPreferenciasLocais pref = DependencyService.Get<iPreferenciasLocais>();
            return new RegistroHUB()
            {
                deviceSerial = pref.obtemPreferencia("DEV_SERIAL_IMEI",""),
                SerialNumber = pref.obtemPreferencia("DEV_SERIAL_IMEI", ""),
                deviceID = pref.obtemPreferencia("DEV_USER_ID",""),
                cdEmpresa = int.Parse(pref.obtemPreferencia("CD_EMPR","441")),
                CompanyCode = int.Parse(pref.obtemPreferencia("CD_EMPR", "441")),
                regKeyERP = pref.obtemPreferencia("REGKEYERP",""),
                UserCode = App.usuarioLogado == null ?  -1 : App.usuarioLogado.cdUsuario
            };
        }
        
       

        public string FileContent { get;  set; }

        /// <summary>
        /// Creating both lists here keeps them non-null for any code that adds results or images
        /// after construction.
        /// </summary>
        public RegistroHUB()
        {
            SPP_IMPORTACAO_HUB_TEMP = new List<ResultadoXML>();
            SPP_IMPORTACAO_HUB_IMG = new List<ImagemXML>();
        }
    }

    [DataContract]
    public class USUARIO
    {
        [DataMember]
        public string dcrEmail { get; set; }
        [DataMember]
        public string dtValidade { get; set; }
        [DataMember]
        public int cdUsuario { get; set; }
        [DataMember]
        public string dcrUsuario { get; set; }
        [DataMember]
        public string dcrLogin { get; set; }
        [DataMember]
        public string dcrSenha { get; set; }
        [DataMember]
        public string cdLanguage { get; set; }
        [DataMember]
        public bool flagLider { get; set; }
        [DataMember]
        public bool flagConfig { get; set; }
    }

    [DataContract]
   public class OS
    {
        [DataMember]
        public string UnidadeOperacional { get; set; }
        [DataMember]
        public string MapKeyNorbebex { get; set; }
        [DataMember]
        public int CdUnidadeGestao { get; set; }
        [DataMember]
        public string abrevUnidadeGestao { get; set; }
        [DataMember]
        public int cdOrdemServ { get; set; }

        [DataMember]
        public string flagOrigemOs { get; set; }

        [DataMember]
        public string dcrOrdemServ { get; set; }
        [DataMember]
        public int cdProgramMedicao { get; set; }
        [DataMember]
        public string dcrProgramMedicao { get; set; }
        [DataMember]
        public DateTime dataPrevista { get; set; }
        [DataMember]
        public double numParcelasPrev { get; set; }
        [DataMember]
        public double numParcelasMed { get; set; }
        [DataMember]
        public string nomFornecedor { get; set; }
        [DataMember]
        public string FlagQualidade { get; set; }

        [DataMember]
        public string AbrevProcesso { get; set; }
        [DataMember]
        public string DcrOrdemServico { get; set; }
        [DataMember]
        public string CdProcesso { get; set; }

        /// <summary>
        /// Has no DataMember, so it is not serialized; it drives imgChk and BackGround.
        /// </summary>
        public bool selecionada { get; set; }

        public string linha1
        {
            get { 
                return cdOrdemServ.ToString() + " - " + dcrOrdemServ; 
            }
        }

        public string linha2
        {
            get
            {
                // For example, a supplier "Alfa" and a date of 5 March give "Alfa - 05/03".
                return nomFornecedor + " - " + dataPrevista.ToString("dd/MM");
            }
        }

        public string linha3
        {
            get
            {
                // Shows planned then measured plot counts, for example 10 and 4 give "10/4".
                return numParcelasPrev.ToString() + "/" + numParcelasMed.ToString();
            }
        }

        public string unidadeGestao
        {
            get
            {
                // abrevUnidadeGestao must be non-null here, because calling ToString on null
                // throws NullReferenceException.
                return abrevUnidadeGestao.ToString() + "-" + CdUnidadeGestao.ToString();
            }
        }

        public string imgChk {
            get
            {
                return selecionada ? "checked.png" : "unchecked.png";
            }
        }
        
        public Color BackGround {
            get
            {
                // A selected row is white and an unselected row is the dark gray 333333.
                return selecionada ? Color.White : Color.FromHex("333333");
            } 
        }
    }
}
