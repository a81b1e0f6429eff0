/*
 * Encrypts and decrypts strings with a symmetric cipher chosen at construction, returning Base64
 * text, and is registered as the Xamarin.Forms dependency for ICriptografia. Criptografa and
 * Descriptografa run the same steps in order. GetKey fits the key string to a size the cipher
 * accepts and derives key bytes from it, those bytes become the algorithm key, and SetIV installs
 * a fixed IV before a transform is created. The algorithm instance and the key string are shared
 * across calls, and GetKey writes its adjusted key back into that string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Security.Keystore;
using Android.Telephony;
using ZalnoTec.Custom;
using ZalnoTec.Dependencias;
using ZalnoTec.Dependencias.Types;
using ZalnoTec.Resx;
using ZalnoTec.WS;
using OxyPlot;
using Plugin.DeviceInfo;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rivets;
using Xamarin.Forms;
using Xamarin.Forms.Maps;


[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.CriptografiaAndroid))]
namespace ZalnoTec.Droid
{
    public class CriptografiaAndroid : ICriptografia
    {
        /// <summary>
        /// Records which cipher was built, so SetIV can choose an IV whose length matches that
        /// cipher's block.
        /// </summary>
        private CryptProviderType _cryptProvider;
        private SymmetricAlgorithm _algorithm;

        /// <summary>
        /// Installs a constant IV sized to the block: 16 bytes for Rijndael and 8 for the other
        /// providers. Because it never changes, decryption rebuilds the same IV without it being
        /// stored with the ciphertext. It runs after the key is assigned and before the encryptor
        /// or decryptor is created.
        /// </summary>
        private void SetIV()
        {
            if(_cryptProvider==CryptProviderType.Rijndael)
            {
                
                _algorithm.IV = new byte[]
            {
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00
            };

            }
            else
            {
                _algorithm.IV = new byte[]
           {
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00
           };
            }

        }

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        private string _key = string.Empty;

        /// <summary>
        /// The parameterless form, which is the one resolved through the dependency attribute,
        /// builds TripleDES in CBC mode with a built-in key.
        /// </summary>
        public CriptografiaAndroid()
        {
            _algorithm = new TripleDESCryptoServiceProvider();
            _cryptProvider = CryptProviderType.TripleDES;
            _key = "CHAVE_PLACEHOLDER";
            _algorithm.Mode = CipherMode.CBC;
        }

        /// <summary>
        /// Unlike the parameterless form, this one sets no key, so the key is whatever is later
        /// assigned through Key.
        /// </summary>
        public CriptografiaAndroid(CryptProviderType cryptProvider)
        {
            switch (cryptProvider)
            {
                case CryptProviderType.Rijndael:
                    _algorithm = new RijndaelManaged();
                    _cryptProvider = CryptProviderType.Rijndael;
                    break;
                case CryptProviderType.RC2:
                    _algorithm = new RC2CryptoServiceProvider();
                    _cryptProvider = CryptProviderType.RC2;
                    break;
                case CryptProviderType.DES:
                    _algorithm = new DESCryptoServiceProvider();
                    _cryptProvider = CryptProviderType.DES;
                    break;
                case CryptProviderType.TripleDES:
                    _algorithm = new TripleDESCryptoServiceProvider();
                    _cryptProvider = CryptProviderType.TripleDES;
                    break;
            }
            _algorithm.Mode = CipherMode.CBC;
        }

        /// <summary>
        /// Fits the key string to the cipher's first legal size range, then expands it with
        /// PasswordDeriveBytes into as many bytes as the string has characters. For TripleDES (128
        /// to 192 bits in 64-bit steps), a 20-character key is 160 bits and rounds up to 192. It is
        /// padded with '*' to 24 characters, so 24 bytes come back. A 30-character key is cut to
        /// 24.
        /// </summary>
        protected virtual byte[] GetKey()
        {
            string salt = string.Empty;

            if (_algorithm.LegalKeySizes.Length > 0)
            {
                int tamanhoChave = _key.Length * 8;
                int tamanhoMinimo = _algorithm.LegalKeySizes[0].MinSize;
                int tamanhoMaximo = _algorithm.LegalKeySizes[0].MaxSize;
                int intervalo = _algorithm.LegalKeySizes[0].SkipSize;

                // The trimmed or padded string replaces _key, so later calls and the Key getter
                // see the adjusted value.
                if (tamanhoChave > tamanhoMaximo)
                {
                    _key = _key.Substring(0, tamanhoMaximo / 8);
                }
                else if (tamanhoChave < tamanhoMaximo)
                {
                    // Keys at or below the minimum go straight to the minimum, and others round up
                    // to the next step. For example, 160 bits with step 64 gives 160 - 32 + 64 =
                    // 192. An exact multiple still gains a full step, as with 192 bits becoming
                    // 256 for Rijndael.
                    int tamanhoValido = (tamanhoChave <= tamanhoMinimo) ? tamanhoMinimo : (tamanhoChave - tamanhoChave % intervalo) + intervalo;
                    if (tamanhoChave < tamanhoValido)
                    {
                        _key = _key.PadRight(tamanhoValido / 8, '*');
                    }
                }
            }

            PasswordDeriveBytes chave = new PasswordDeriveBytes(_key, Encoding.ASCII.GetBytes(salt));
            // The character count serves as the byte count, and after the resizing above it is a
            // legal key length.
            return chave.GetBytes(_key.Length);
        }

        /// <summary>
        /// Encodes the text as ASCII, encrypts it under the derived key and fixed IV, and returns
        /// the ciphertext as Base64.
        /// </summary>
        public virtual string Criptografa(string plainText)
        {
            byte[] textoBytes = Encoding.ASCII.GetBytes(plainText);
            byte[] chaveBytes = GetKey();

            _algorithm.Key = chaveBytes;
            SetIV();

            ICryptoTransform encriptador = _algorithm.CreateEncryptor();
            MemoryStream memoria = new MemoryStream();
            CryptoStream cripto = new CryptoStream(memoria, encriptador, CryptoStreamMode.Write);

            cripto.Write(textoBytes, 0, textoBytes.Length);
            // Writes the final padded block; without this, the last partial block would be missing
            // from the buffer.
            cripto.FlushFinalBlock();

            byte[] resultado = memoria.ToArray();
            return Convert.ToBase64String(resultado, 0, resultado.GetLength(0));
        }

        public virtual string Descriptografa(string cryptoText)
        {
            // Base64 parsing sits outside the try, so malformed input throws FormatException
            // instead of returning null.
            byte[] criptoBytes = Convert.FromBase64String(cryptoText);
            byte[] chaveBytes = GetKey();

            _algorithm.Key = chaveBytes;
            SetIV();

            ICryptoTransform decriptador = _algorithm.CreateDecryptor();
            try
            {
                MemoryStream memoria = new MemoryStream(criptoBytes, 0, criptoBytes.Length);
                CryptoStream cripto = new CryptoStream(memoria, decriptador, CryptoStreamMode.Read);
                StreamReader leitor = new StreamReader(cripto);
                return leitor.ReadToEnd();
            }
            catch
            {
                // A failure while reading, such as a padding error from a different key, yields
                // null instead of an exception.
                return null;
            }
        }
    }
}
