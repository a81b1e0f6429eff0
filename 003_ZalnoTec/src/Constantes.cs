/*
 * Collects application-wide values in one static class. Compile-time string constants give fixed
 * names and keys, and mutable static fields hold values that other code reads and assigns at
 * runtime. All of that shared state is process-wide and has no locking around it.
 */
using System;
using Android.Views;
using Android.OS;

namespace ZalnoTec
{
    public static class Constantes
    {
        public const String APP_NORBEBEX_VIEW = "VIEW";
        public const String APP_NORBEBEX_SELECT = "SELECT";
        public const String APP_NORBEBEX_SYNC = "SYNC";
        public const String APP_NORBEBEX = "com.isg.norbebex.ExternalCallActivity";
        public const String SERVER_URL = "serverURL";
        public const String APP_GROUP = "IFL01"; //group de acesso ao web service
        public  const String DEVICE_NAME = "DEV_NAME";
        public const String COD_EMPRESA = "CD_EMPR";
        public const String DATA_LAST_DOWNLOAD = "ultimaDataBaixada";
        public const String URL_POSFIX = "/WS_DratevikHub/WS_DratevikHub.asmx"; //caminho do webservice. Geralmente é webservice.asmx ou webservice.asmx
        public const String FIRST_LAUNCH = "FIRST_LAUNCH";
        public const String DEVICE_SERIAL = "DEV_SERIAL_IMEI";
        public const String DEVICE_ID = "DEV_USER_ID";
        public const String URL_IMAGE = "URL_IMAGE";
        public const String logo = "logo.png";
        public const String USERNAME = "USERNAME";
        public const String KEEP_SESSION = "KEEP_SESSION";
        public const String CD_USUARIO = "CD_USUARIO"; //codigo do usuario logado
        public const String DSC_USUARIO = "DSC_USUARIO"; //nome do usuario logado
        public const String FILE_USERS = "users.dat";
        public const String REGKEYERP = "REGKEYERP";
        public const String BANCO = "data.sqlite";
        /// <summary>
        /// A static view reference with no initial value, so it is null until assigned and the last
        /// assignment wins.
        /// </summary>
        public static View screem;
        public const String MODO = "MODO";
        /// <summary>
        /// Must be set before any norbebexJSON is built, since its constructor copies them.
        /// </summary>
        public static string client_key;
        public static string application_key;

        public const String PROCESSO_SILVICULTURA = "PROCESSO_SILVICULTURA";
        public const String PROCESSO_COLHEITA = "PROCESSO_COLHEITA";
        public const String PROCESSO_TRANSPORTE = "PROCESSO_TRANSPORTE";

        /// <summary>
        /// Both start as empty strings and stay empty until some code assigns them, so an earlier
        /// read gets "".
        /// </summary>
        public static String SERVER_URL_VALUE = "";
        public static string COMPANY_CODE = "";
        /// <summary>
        /// Evaluates to 200000, which is 200 seconds converted to milliseconds and cast to int.
        /// </summary>
        public static Int32 timeout = (int)TimeSpan.FromSeconds(200).TotalMilliseconds;

        /// <summary>
        /// These fields are read from the localized resources once, when the class is first
        /// initialized, so changing the UI culture later does not update them.
        /// </summary>
        public static string MODO_INVENTARIO = Resx.AppResources.inventory;
        public static string MODO_QUALIDADE = Resx.AppResources.quality;

        /// <summary>
        /// Starts with the same resource string as MODO_INVENTARIO, so it compares equal to it
        /// until something reassigns it.
        /// </summary>
        public static string MODOAPP = Resx.AppResources.inventory;
        public static string TIMEOUT = "TIMEOUT";
        public static string TIT_SUCESSO = Resx.AppResources.success;
        public static string TIT_ERROR = Resx.AppResources.error;
        public static string MSG_ERROR = Resx.AppResources.errorOccurred;
        public static string OK = Resx.AppResources.ok;
        public static string androidPackageName = "br.com.dratevik.inventario";
        public static string androidApkName = "analytics.apk";
        
    }
}
