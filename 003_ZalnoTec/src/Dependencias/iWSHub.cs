/*
 * Web-service hub contract covering device configuration, fetching users and OS records, building
 * an OS database and sending data. Operations return void and report success or failure through
 * paired events. resetHandlers takes a WSHandler value, whose names match these events. The
 * contract also offers a connection check, an APK version lookup that returns the name only when
 * requested, and a URL refresh.
 */
using System;
using ZalnoTec.WS;

namespace ZalnoTec.Dependencias
{
    public interface iWSHub
    {

        void configureDevice(String nomeDispositivo, int cdEmpresa);

        void getUsers(RegistroHUB dados);

        void getOS(RegistroHUB dados);

        void gerarBancoOs(RegistroHUB dados);

        void enviarDados(RegistroHUB dados);
        void resetHandlers(WSHandler item);

        bool isConnected();

        string getApkVersion(Boolean versionName = false);
        void atualizaUrl();

        event EventHandler onConfigurationError;
        event EventHandler onGetUserError;
        event EventHandler onGetUserCompleted;
        event EventHandler onConfigurationSucceded;
        event EventHandler onOSCompleted;
        event EventHandler onPostResultadoCompleted;
        event EventHandler onPostResultadoError;
        event EventHandler onRegistroCompleted;
        event EventHandler onGerarBancoOsCompleted;
        event EventHandler onGerarBancoOsError;
    }
}
