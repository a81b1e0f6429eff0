/*
 * Supplies the Xamarin.Forms DependencyService with the Android ISQLite implementation, returning
 * a SQLite connection to a database file in the app's personal folder. The first call copies the
 * packaged raw resource into that file through ReadWriteStream, and later calls open the existing
 * copy, so data written earlier is kept.
 */
using System;
using System.IO;
using Android.Content.Res;
using Xamarin.Forms;

[assembly: Dependency(typeof(ZalnoTec.Droid.SQLite_Android))]
namespace ZalnoTec.Droid {
   public class SQLite_Android : ISQLite {
      public SQLite_Android() {
      }
      public SQLite.SQLiteConnection GetConnection()
      {
            var sqliteFilename = "data.sqlite";
           string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
           string path = Path.Combine(documentsPath, sqliteFilename);
           // The copy happens only when no file exists, so a newer packaged database never
           // replaces one already on the device.
           if (!System.IO.File.Exists(path))
           {
               var s = Forms.Context.Resources.OpenRawResource(Resource.Raw.data);
               // create a write stream
               FileStream writeStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
               // write the stream
               ReadWriteStream(s, writeStream);
           }

           var conn = new SQLite.SQLiteConnection(path, true);
           return conn;
      }
      private void ReadWriteStream(Stream readStream, Stream writeStream)
      {
               int Length = 256;
               Byte[] buffer = new Byte[Length];
               // Copies 256 bytes at a time until Read returns 0, then closes both streams so the
               // file is fully written before SQLite opens it.
               int bytesRead = readStream.Read(buffer, 0, Length);
               // write the required bytes
               while (bytesRead > 0)
               {
                   writeStream.Write(buffer, 0, bytesRead);
                   bytesRead = readStream.Read(buffer, 0, Length);
               }
               readStream.Close();
               writeStream.Close();
      }
   }
}
