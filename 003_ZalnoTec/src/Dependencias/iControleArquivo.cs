/*
 * Declares WSHandler, whose values name web-service outcome events, and iControleArquivo, a
 * file-transfer contract. Uploads and downloads take a RegistroHUB and return void, reporting
 * progress, errors and completion through events, so callers should subscribe before starting an
 * operation to see its outcome. cancelaOperacao has an EventHandler-shaped signature, so it can be
 * attached directly to an event. Users can also be stored to and reloaded from a file as a list.
 */
using ZalnoTec.WS;
using System;
using System.Collections.Generic;

namespace ZalnoTec.Dependencias
{
    public enum WSHandler
    {
        onConfigurationError,
        onGetUserError,
        onGetUserCompleted,
        onConfigurationSucceded,
        onPostResultadoCompleted,
        onPostResultadoError,
        onOSCompleted,
        onRegistroCompleted,
        onGerarBancoOsCompleted,
        onGerarBancoOsError,
        SyncCompleted
    }


    public interface iControleArquivo
    {

        void initDirectories();
        void uploadDeleteZipFiles(RegistroHUB dados);

        int countFilesToUpload();

        event EventHandler onArquivoEnviado;
        event EventHandler onErroOperacaoUpload;
        event EventHandler onErroOperacaoDownload;
        event EventHandler onOperacaoUploadTerminada;
        event EventHandler onDownloadArquivoCompleted;

        void downloadZipFile(RegistroHUB dados);

        void cancelaOperacao(object sender, System.EventArgs args);

        void salvaUsuariosEmArquivo(List<USUARIO> usuarios);

        List<USUARIO> obtemUsuariosDeArquivo();


    }
}
