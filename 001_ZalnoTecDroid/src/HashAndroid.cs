/*
 * Hashes a string with MD5 and returns the digest as 32 uppercase hex characters. BitConverter
 * gives pairs such as '0A-FF', and removing the dashes leaves '0AFF'.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using ZalnoTec.Dependencias;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(ZalnoTec.Droid.HashAndroid))]
namespace ZalnoTec.Droid
{
    public class HashAndroid : iHash
    {
        public string generateMD5(string pass)
        {
            MD5 md5 = MD5.Create();
            byte[] bytes = Encoding.Default.GetBytes(pass);
            return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", String.Empty);
        }       
    }
}
