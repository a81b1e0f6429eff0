/*
 * Chooses the culture for resource strings: a user with the Uruguay code gets Spain's Spanish, any
 * other user or no user gets Brazilian Portuguese, and definirIdioma applies that to
 * AppResources.Culture.
 */
using ZalnoTec.Resx;
using System;
using System.Globalization;

namespace ZalnoTec.Class
{
    public class LanguageManager
    {
        private static readonly string languageUruguai = "es-UY";
        private static readonly string languageEspanhol = "es-ES";
        private static readonly string languageBrasil = "pt-BR";

        public static string getLanguage(WS.USUARIO usuario)
        {
            if (usuario == null)
            {
                return languageBrasil;
            }
            // Only es-UY is recognised, and it is mapped to es-ES.
            if (usuario.cdLanguage == languageUruguai)
            {
                return languageEspanhol;
            }
            return languageBrasil;
        }

        public static void definirIdioma(WS.USUARIO usuario)
        {
            try
            {
                // Tests App.usuarioLogado rather than the usuario argument; when that test fails,
                // the device's current culture is used.
                if (DratevikExtend.isEmptyOrNull(App.usuarioLogado) == false)
                {
                    string language = getLanguage(usuario);
                    if (DratevikExtend.isEmptyOrNull(language) == false)
                    {
                        AppResources.Culture = new CultureInfo(language);
                        return;
                    }
                }
                AppResources.Culture = CultureInfo.CurrentCulture;
            }
            catch (Exception excecao)
            {
                Console.WriteLine(excecao.Message);
            }
        }
    }
}
