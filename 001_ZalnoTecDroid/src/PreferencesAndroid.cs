/*
 * Implements iPreferenciasLocais over Android shared preferences, storing and reading string
 * values by key.
 */
using System.Text;
using Android.App;
using Android.Content;
using ZalnoTec.Dependencias;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.PreferencesAndroid))]
namespace ZalnoTec.Droid
{
    public class PreferencesAndroid:iPreferenciasLocais
    {
        ISharedPreferences sharedPreferences;
        public PreferencesAndroid()
        {
            // The store is opened once per instance in private mode, so only this app can read it.
            sharedPreferences = Android.App.Application.Context.GetSharedPreferences("Constantes.SERVER_URL", FileCreationMode.Private);
        }

        public string obtemPreferencia(string preferencia, string padrao = "")
        {
            // Returns padrao, an empty string unless given, when no value is saved under the key.
            return sharedPreferences.GetString(preferencia, padrao);
        }
        public void salvaPreferencia(string preferencia, string valor)
        {
            var editor = sharedPreferences.Edit();
            editor.PutString(preferencia, valor);
            // Apply writes to memory at once and to disk in the background, and reports no success
            // result.
            editor.Apply();
        }

    }
}
