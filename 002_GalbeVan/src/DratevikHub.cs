/*
 * Public entry point to the hub. The constructors set the service address and timeout.
 * RegistraDispositivo registers the device and keeps the returned RegistroHub. Sync and the
 * version and download methods each build a new ServerMethod subclass per call. The address and
 * timeout live in static Connection properties, so every instance shares the values set most
 * recently.
 */
using GalbeVan.Control;
using GalbeVan.Control.Hub;
using GalbeVan.Model;
using GalbeVan.Model.Hub;
using GalbeVan.Model.Hub.SOAP;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalbeVan
{
    /// <summary>
    /// Ponto de entrada para comunicação com o servidor HUB
    /// </summary>
    public class DratevikHub
    {
        private RegistroHub registroHub;
        /// <summary>
        /// The RegistroHub setter sets this to true, also when null is assigned. Sync checks it
        /// before sending.
        /// </summary>
        private bool isRegistered;

        /// <summary>
        /// Init resets this to 15 seconds, so a value assigned earlier is overwritten when another
        /// instance is constructed.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return Connection.Timeout; }
            set { Connection.Timeout = value; }
        }

        public RegistroHub RegistroHub
        {
            get { return registroHub; }
            set
            {
                registroHub = value;
                isRegistered = true;
            }
        }

        public int CdUsuario { get; set; }

        /// <summary>
        /// Monta o endereço completo do serviço e define o timeout padrão
        /// </summary>
        private void Init(string url)
        {
            // An address containing ".asmx" in any case is kept as it is. Otherwise the default
            // service path is appended, so "srv" becomes "srv/ws_inflorhub/ws_inflorhub.asmx".
            if (!url.ToUpper().Contains("/WS_INFLORHUB/WS_INFLORHUB.ASMX") && !url.ToUpper().Contains(".ASMX"))
            {
                url += "/ws_inflorhub/ws_inflorhub.asmx";
            }
            Connection.URL = url;
            Timeout = TimeSpan.FromSeconds(15);
        }

        public DratevikHub(string url)
        {
            Init(url);
            isRegistered = false;
        }

        public DratevikHub(string url, RegistroHub registroHub, int? cdUsuario = null)
        {
            Init(url);
            RegistroHub = registroHub;
            // A null user code keeps the current value, which is 0 on a new object, so Sync throws
            // until CdUsuario is set.
            CdUsuario = cdUsuario ?? CdUsuario;
        }

        /// <summary>
        /// Envia uma requisição de sincronismo para o servidor HUB
        /// </summary>
        public Task<P> Sync<R, P>(R request) where R : SyncBaseRequest
        {
            if (!isRegistered)
            {
                throw new Exception("Dispositivo ainda nao registrado");
            }
            if (CdUsuario <= 0)
            {
                throw new Exception("Usuario não informado");
            }
            // The user code is stamped onto the request here. The Sync constructor adds the
            // company code and serial number from the stored registration.
            request.UserCode = CdUsuario;
            var sync = new Control.Hub.Sync(request, registroHub);
            return sync.sendSync<R, P>(request);
        }

        /// <summary>
        /// Registra o dispositivo no servidor HUB
        /// </summary>
        public async Task<RegistroHub> RegistraDispositivo(RegisterDeviceRequest registerData)
        {
            // The serial gets "_" plus the group id unless it already contains it, so "ABC" with
            // group "G1" becomes "ABC_G1". A null groupDeviceId makes Contains throw.
            if (!registerData.serialNumber.Contains(registerData.groupDeviceId))
            {
                registerData.serialNumber = registerData.serialNumber + "_" + registerData.groupDeviceId;
            }
            RegistroHub registro = await new RegisterDevice().registraDispositivo(registerData);
            RegistroHub = registro;
            return registro;
        }

        /// <summary>
        /// Obtém informações sobre a última versão do aplicativo
        /// </summary>
        public Task<RetornoVersao> ObtemUltimaVersao(string appNamespace, int cdEmpresa)
        {
            return new Update().obtemUltimaVersao(appNamespace, cdEmpresa);
        }

        /// <summary>
        /// Baixa o aplicativo compactado em gzip
        /// </summary>
        public Task<byte[]> BaixarAplicativoGzip(string appNamespace, int cdEmpresa, string versao = null, IProgress<decimal> callback = null)
        {
            return new Update().baixaAPP(appNamespace, cdEmpresa, versao, callback);
        }

        /// <summary>
        /// Baixa o aplicativo já descompactado
        /// </summary>
        public async Task<byte[]> BaixarAplicativo(string appNamespace, int cdEmpresa, string versao = null, IProgress<decimal> callback = null)
        {
            byte[] gzip = await new Update().baixaAPP(appNamespace, cdEmpresa, versao, callback);
            // Progress reports cover only the download, not this decompression.
            return await Util.unzipGzip(gzip);
        }
    }
}
