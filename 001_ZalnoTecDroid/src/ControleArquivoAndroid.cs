/*
 * Moves zip archives between the device's external storage and a web service, and saves a user
 * list as XML in the app's private folder. A download calls ZipSyncAsync, and its completion
 * handler writes the returned bytes to a fixed file in the download folder, then raises a
 * completion or error event. Uploads run as a loop that drives itself. countFilesToUpload must run
 * first to fill the file list and the counter. Each uploadDeleteZipFiles call then sends one
 * archive, and its completion handler deletes that archive and calls uploadDeleteZipFiles again
 * until the counter reaches zero. A shared cancel flag, reset by initializeWS, stops either flow
 * at its next completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using System.IO;
using Xamarin.Forms;
using ZalnoTec.Droid.wsHub;
using ZalnoTec.Resx;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.ControleArquivoAndroid))]
namespace ZalnoTec.Droid
{
    public class ControleArquivoAndroid : Dependencias.iControleArquivo
    {
        /// <summary>
        /// Created once and reused, so its completion handlers are attached only one time.
        /// </summary>
        private WS_DratevikHub wsHub;
        /// <summary>
        /// List of zip paths taken by countFilesToUpload. The upload loop indexes into it, and it
        /// is also passed to the media scanner and the finish event.
        /// </summary>
        private string[] caminhoDosArquivos;
        private string pathAbsolute;
        private string pathDownload;
        private string pathUpload;
        /// <summary>
        /// Number of files still to send. The next file is at index Length minus this value: with 3
        /// files the counter goes 3, 2, 1, which gives indexes 0, 1, 2.
        /// </summary>
        private int arquivosParaEnviar;
        /// <summary>
        /// Set by cancelaOperacao and cleared by each initializeWS call. Completion handlers check
        /// it before going on.
        /// </summary>
        private bool processoCancelado;
        /// <summary>
        /// Path of the archive being sent, read by syncZipCompletado so it can delete the file
        /// after a successful send.
        /// </summary>
        private string arquivo;

        public event EventHandler onArquivoEnviado;
        public event EventHandler onErroOperacaoUpload;
        public event EventHandler onErroOperacaoDownload;
        public event EventHandler onOperacaoUploadTerminada;
        public event EventHandler onDownloadArquivoCompleted;

        /// <summary>
        /// Parameters from the upload call, kept so the completion handler can start the next
        /// upload with the same data.
        /// </summary>
        WS.RegistroHUB dados;

        /// <summary>
        /// Later calls only refresh the URL. Returning before the += lines keeps each completion
        /// event from being handled twice. The method also clears the cancel flag, so every new
        /// operation starts uncancelled.
        /// </summary>
        private void initializeWS()
        {
            processoCancelado = false;

            if (wsHub != null)
            {
                wsHub.Url = Constantes.SERVER_URL_VALUE;
                return;
            }

            wsHub = new WS_DratevikHub();
            wsHub.Url = Constantes.SERVER_URL_VALUE;
            wsHub.Timeout = Constantes.timeout;
            wsHub.ZipSyncCompleted += new ZipSyncCompletedEventHandler(zipSyncCompletado);
            wsHub.SyncZipCompleted += new SyncZipCompletedEventHandler(syncZipCompletado);
        }

        public ControleArquivoAndroid()
        {
            // Builds the app folder under external storage and its import and export subfolders,
            // then makes sure they exist.
            pathAbsolute = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, AppResources.appName + "/");
            pathDownload = Path.Combine(pathAbsolute, AppResources.imported);
            pathUpload = Path.Combine(pathAbsolute, AppResources.exported);

            initDirectories();
        }

        public void initDirectories()
        {
            // Nothing to do when both folders already exist. Otherwise both are created if needed
            // and each gets a placeholder file.
            if (new Java.IO.File(pathDownload).Exists() && new Java.IO.File(pathUpload).Exists())
                return;

            string[] paths = { pathDownload, pathUpload };

            foreach (string path in paths)
            {
                Java.IO.File diretorio = new Java.IO.File(path + "/");

                if (!diretorio.Exists())
                    diretorio.Mkdirs();

                // Java's single-argument setters apply these permissions for the owner.
                diretorio.SetExecutable(true);
                diretorio.SetReadable(true);
                diretorio.SetWritable(true);
            }

            // The placeholders are reported to the media scanner so the media store indexes the
            // new folders.
            criaArquivoParaInicializarDiretorio(pathUpload);
            criaArquivoParaInicializarDiretorio(pathDownload);
        }

        private void criaArquivoParaInicializarDiretorio(string path)
        {
            // Placeholder named '.file'. DeleteOnExit marks it for removal when the Java VM exits,
            // and CreateNewFile does nothing if the file already exists. Errors from both are
            // ignored so setup does not stop here.
            Java.IO.File arquivo = new Java.IO.File(path + "/.file");

            try
            {
                arquivo.DeleteOnExit();
            }
            catch (Exception) { }

            try
            {
                arquivo.CreateNewFile();
            }
            catch (Exception) { }

            MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { arquivo.AbsolutePath }, null, null);
        }

        public int countFilesToUpload()
        {
            initDirectories();
            // The search is recursive, so zips in subfolders count too. An empty folder gives 0,
            // which makes uploadDeleteZipFiles return at once.
            caminhoDosArquivos = Directory.GetFiles(pathUpload, "*.zip", SearchOption.AllDirectories);
            
            return arquivosParaEnviar = caminhoDosArquivos.Length;
        }

        public void downloadZipFile(WS.RegistroHUB dados)
        {
            initializeWS();
            // Request body built by Util from the registration data and the two fixed names. The
            // reply arrives in zipSyncCompletado.
            XmlNode dadosWS = Util.createXmlParametersDownloadSync(dados, "DsBuscaDadosVenda", "getDadosMestres");

            wsHub.ZipSyncAsync(dadosWS);
        }

        private void zipSyncCompletado(object sender, ZipSyncCompletedEventArgs args)
        {
            // After a cancel, the downloaded bytes are dropped and no event is raised.
            if (processoCancelado)
                return;

            if (args.Error != null)
            {
                // The exception itself is passed as the sender of the error event.
                if (onErroOperacaoDownload != null)
                    onErroOperacaoDownload(args.Error, null);
                
                return;
            }

            byte[] result = args.Result;

            salvaArquivoZip(result);
        }

        /// <summary>
        /// async void: the caller does not wait, and the outcome is reported only through the
        /// events. The file name is fixed, so each download overwrites the previous one.
        /// </summary>
        private async void salvaArquivoZip(byte[] arquivoZip)
        {
            initDirectories();
            string dstPath = Path.Combine(pathDownload, AppResources.filename + ".zip");

            try
            {
                // The write runs on a pool thread. Any failure while writing or scanning raises
                // onErroOperacaoDownload with this instance as the sender.
                await Task.Run(() => File.WriteAllBytes(dstPath, arquivoZip));

                MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { dstPath }, null, null);
            }
            catch (Exception)
            {
                if (onErroOperacaoDownload != null)
                    onErroOperacaoDownload(this, null);

                return;
            }

            // The sender is the boxed cancel flag, so listeners can tell whether a cancel arrived
            // while the file was being written.
            if (onDownloadArquivoCompleted != null)
                onDownloadArquivoCompleted(processoCancelado, null);
        }

        /// <summary>
        /// Sends one archive per call. countFilesToUpload must run first; with the counter at zero
        /// this returns without sending.
        /// </summary>
        public void uploadDeleteZipFiles(WS.RegistroHUB dados)
        {
            initializeWS();

            if (arquivosParaEnviar == 0)
                return;
            
            this.dados = dados;
            // Picks the oldest unsent entry: Length 3 and counter 2 give index 1.
            arquivo = caminhoDosArquivos[caminhoDosArquivos.Length - arquivosParaEnviar];

            XmlNode dadosWS = Util.createXmlParametersSync(dados, "DsEnviarVendas", "postSubirVendas");
            // The whole archive is read into memory before the asynchronous send.
            byte[] conteudo = getBytesFromArquivo(arquivo);
            wsHub.SyncZipAsync(dadosWS, conteudo);
        }

        private void syncZipCompletado(object sender, SyncZipCompletedEventArgs e)
        {
            // On error the archive stays on disk and the counter is not decreased, so a later call
            // sends the same file again.
            if (e.Error != null)
            {
                if (onErroOperacaoUpload != null)
                    onErroOperacaoUpload(e.Error, null);

                return;
            }
            // Delete and rescan happen before the cancel check, so the archive just sent is
            // removed even when a cancel arrived meanwhile. The scan is given the whole list, so
            // the media store can drop the deleted entry.
            File.Delete(arquivo);

            MediaScannerConnection.ScanFile(Android.App.Application.Context, caminhoDosArquivos, null, null);

            if (onArquivoEnviado != null)
                onArquivoEnviado(arquivo, null);

            // A cancel stops the loop here, before the counter drops, so onOperacaoUploadTerminada
            // is not raised.
            if (processoCancelado)
                return;

            notifyArquivoEnviado();

            // Each completion starts the next send through the web-service callback. When
            // notifyArquivoEnviado has brought the counter to zero, this call returns at once.
            uploadDeleteZipFiles(dados);
        }

        /// <summary>
        /// Decrements the counter. When it reaches zero, raises the finish event with the file list
        /// as the sender.
        /// </summary>
        private void notifyArquivoEnviado()
        {
            arquivosParaEnviar--;

            if (arquivosParaEnviar > 0)
                return;

            if (onOperacaoUploadTerminada != null)
                onOperacaoUploadTerminada(caminhoDosArquivos, null);
        }

        /// <summary>
        /// Copies the file into a MemoryStream and returns its bytes. Throws if the file cannot be
        /// opened.
        /// </summary>
        private byte[] getBytesFromArquivo(string arquivo)
        {
            FileStream input = new FileStream(arquivo, FileMode.Open, FileAccess.Read);
            MemoryStream memoryStream = new MemoryStream();

            input.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Copies in 256-byte chunks until Read returns 0, then closes both streams, so callers
        /// must not use them afterwards.
        /// </summary>
        protected void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);

            // write the required bytes
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length); // Read(byte[] buffer, int offset, int count)
            }

            fecharStreams(readStream, writeStream);
        }

        protected void fecharStreams(Stream read, Stream write)
        {
            read.Close();
            write.Close();
        }

        /// <summary>
        /// Has the EventHandler signature so it can be subscribed to a cancel event. It only sets
        /// the flag; a request already sent still runs to completion.
        /// </summary>
        public void cancelaOperacao(object sender, EventArgs args)
        {
            processoCancelado = true;
        }

        /// <summary>
        /// Serializes the list into memory, reloads it as an XmlDocument and saves it as users.dat
        /// in the private Personal folder. Any earlier file is replaced.
        /// </summary>
        public void salvaUsuariosEmArquivo(List<WS.USUARIO> usuarios)
        {
            string folderAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            XmlDocument doc = new XmlDocument();
            var serializer = new XmlSerializer(typeof(List<WS.USUARIO>));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, usuarios);
                stream.Position = 0;
                doc.Load(stream);
                doc.Save(Path.Combine(folderAppDataPath, "users.dat"));
                stream.Close();
            }
        }

        /// <summary>
        /// Reads users.dat back. XmlDocument.Load throws if the file has never been written.
        /// Setting XmlResolver to null on both the document and the reader stops external resources
        /// from being fetched while parsing.
        /// </summary>
        public List<WS.USUARIO> obtemUsuariosDeArquivo()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "users.dat"));

            List<WS.USUARIO> usuarios;
            using (var reader = new StringReader(doc.InnerXml))
            {
                var serializer = new XmlSerializer(typeof(List<WS.USUARIO>));
                using (var xmlReader = new XmlTextReader(reader))
                {
                    xmlReader.XmlResolver = null;
                    usuarios = (List<WS.USUARIO>)serializer.Deserialize(xmlReader);
                    xmlReader.Close();
                }
                reader.Close();
            }
            return usuarios;
        }
    }
}
