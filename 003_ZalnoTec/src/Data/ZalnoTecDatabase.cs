/*
 * Wraps one SQLite connection from the Xamarin.Forms DependencyService and makes sure the tables
 * for a fixed list of model types exist as soon as it is constructed. It offers generic read,
 * save, update, delete and insert helpers, and these share a static lock. AtualizaDB and RecriarDB
 * drop tables and then call CreateDatabase to rebuild them empty. DeleteDatabasePictures goes
 * through App.Database, not this instance, to remove image files and SPP_IMAGEM rows.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using ZalnoTec.Model;
using SQLite;
using Xamarin.Forms;

namespace ZalnoTec.Data
{
    public class ZalnoTecDatabase
    {
        /// <summary>
        /// This field is static, so every instance serializes its locked calls on the same object.
        /// CreateDatabase, ExecuteEscalar and the drop methods do not take this lock.
        /// </summary>
        private static object locker = new object();
        private SQLite.SQLiteConnection database;

        public void CreateDatabase()
        {
            // Every table type kept on the device belongs in this list. A type left out gets its
            // table only when Get first fails to read it.
            List<DratevikModel> models = new List<DratevikModel>();
            models.Add(new Config());
            models.Add(new SEG_USUARIO());
            models.Add(new SPP_ASSOC_PRESC_OPER());
            models.Add(new SPP_GRUPOS_ATRIBUTOS());
            models.Add(new SPP_GRUPOS_FUNCIONAIS());
            models.Add(new SPP_ITENS_MED_INTENSIDADE());
            models.Add(new SPP_LIMITES_VALIDACOES());
            models.Add(new SPP_OBJETIVOS_MEDICAO());
            models.Add(new SPP_PLANTIOS());
            models.Add(new SPP_RESULTADOS2());
            models.Add(new SPP_MEDICOES());
            models.Add(new SPP_OPERACOES());
            models.Add(new SPP_MEDICOES_PARCELAS());
            models.Add(new CFG_REGIAO_PROJETO());
            models.Add(new SPP_CLASSIFICACOES());
            models.Add(new SPP_IMAGEM());
            models.Add(new SPP_ORDEM_SERVICO_QUALI());
            models.Add(new SPP_CONFIG_SECOES());
            models.Add(new SPP_EXPERIMENTO_PARCELA());
            models.Add(new SPP_EXP_TRATAMENTO_DADOS());
            models.Add(new PLA_OPERACAO_PROGRAMADA());
            models.Add(new SIS_CONSTANTE());
            models.Add(new SPP_MOTIVOS_ANULACOES());
            models.Add(new SPP_CONFIG_SISTEMA());

            foreach (var model in models)
            {
                if (!database.TableMappings.Any(a => a.GetType() == model.GetType()))
                {
                    database.CreateTable(model.GetType());
                }
            }

            /* Foi necessário um model especial para obter as informações para exibição na tabela: SPP_RESULTADOS_LIST 
                 * No entanto este model não possui database relacionado, logo, o comando CREATE TABLE será executado apenas uma vez 
                 * e SEMPRE no model 'SPP_RESULTADOS_LIST_GROUP', pois este é o último model obtido no array acima. Lembrando que
                 * o comando CREATE TABLE não será executado caso a tabela já exista. Uma vez obtida as informações da query associando
                 * o model exclusivo SPP_RESULTADOS_LIST, esta é incluida no array e o novo comando CREATE TABLE será executado.
                 * */
            models.Add(new SPP_RESULTADOS_LIST_GROUP());
            // SPP_RESULTADOS_LIST_GROUP was just added, so it is the last item, and this line
            // creates exactly that table.
            database.CreateTable(models.LastOrDefault().GetType());
        }

        /// <summary>
        /// An ISQLite implementation must be registered with the DependencyService before this
        /// runs. The connection stays fixed for the life of the instance.
        /// </summary>
        public ZalnoTecDatabase()
        {
            database = DependencyService.Get<ISQLite>().GetConnection();
            CreateDatabase();
        }

        /// <summary>
        /// Runs the given SQL text as is, with no parameters, and maps each row's columns onto T by
        /// name. The caller builds the whole statement, as SPP_RESULTADOS_LIST_GROUP does with
        /// string.Format.
        /// </summary>
        public List<T> ExecuteEscalar<T>(string sql) where T : new()
        {
            return database.Query<T>(sql);
        }

        /// <summary>
        /// Empties only SPP_RESULTADOS2, by dropping it and recreating it. All other tables keep
        /// their rows.
        /// </summary>
        public void AtualizaDB()
        {
            database.DropTable<SPP_RESULTADOS2>();
            this.CreateDatabase();
        }

        /// <summary>
        /// Config, SPP_CONFIG_SISTEMA and SPP_RESULTADOS_LIST_GROUP are not dropped here, so they
        /// keep their rows. The other tables come back empty from CreateDatabase.
        /// </summary>
        public void RecriarDB()
        {
            //Primeiro as tabelas de resultados para não dar erro
            database.DropTable<SPP_RESULTADOS2>();
            //Depois as demais tabelas
            database.DropTable<SEG_USUARIO>();
            database.DropTable<SPP_ASSOC_PRESC_OPER>();
            database.DropTable<SPP_GRUPOS_ATRIBUTOS>();
            database.DropTable<SPP_GRUPOS_FUNCIONAIS>();
            database.DropTable<SPP_ITENS_MED_INTENSIDADE>();
            database.DropTable<SPP_LIMITES_VALIDACOES>();
            database.DropTable<SPP_OBJETIVOS_MEDICAO>();
            database.DropTable<SPP_PLANTIOS>();
            database.DropTable<SPP_RESULTADOS2>();
            database.DropTable<SPP_MEDICOES>();
            database.DropTable<SPP_OPERACOES>();
            database.DropTable<SPP_MEDICOES_PARCELAS>();
            database.DropTable<CFG_REGIAO_PROJETO>();
            database.DropTable<SPP_CLASSIFICACOES>();
            database.DropTable<SPP_IMAGEM>();
            database.DropTable<SPP_ORDEM_SERVICO_QUALI>();
            database.DropTable<SPP_CONFIG_SECOES>();
            database.DropTable<SPP_EXPERIMENTO_PARCELA>();
            database.DropTable<SPP_EXP_TRATAMENTO_DADOS>();
            database.DropTable<PLA_OPERACAO_PROGRAMADA>();
            database.DropTable<SIS_CONSTANTE>();
            database.DropTable<SPP_MOTIVOS_ANULACOES>();

            this.CreateDatabase();
        }

        /// <summary>
        /// If building the table query throws, the table is created and the query is built once
        /// more. The lock covers only this building; rows are read later, when the caller
        /// enumerates the result.
        /// </summary>
        public IQueryable<T> Get<T>() where T : new()
        {
            lock (locker)
            {
                try
                {
                    return (from i in database.Table<T>() select i).AsQueryable<T>();
                }
                catch (Exception)
                {
                    database.CreateTable<T>();
                    return (from i in database.Table<T>() select i).AsQueryable<T>();
                }
            }
        }

        /// <summary>
        /// T must derive from DratevikModel and have a public int Id, or the cast or the reflection
        /// throws. A nonzero Id updates that row and returns the Id. An Id of 0 inserts the item
        /// and returns Insert's count of rows added (for example 1), not the new key.
        /// </summary>
        public int Save<T>(T item) where T : class
        {
            DratevikModel c_Model = (DratevikModel)(object)item;
            object id = item.GetType().GetProperty("Id").GetValue(item, null);

            lock (locker)
            {
                if ((int)id != 0)
                {
                    database.Update(item);
                    return (int)id;
                }
                else
                {
                    return database.Insert(item);
                }
            }
        }

        /// <summary>
        /// Any failure is rethrown as a plain Exception that carries only the message, so callers
        /// cannot catch it by its original type.
        /// </summary>
        public int UpdateTable<T>(T item) where T : class
        {
            DratevikModel c_Model = (DratevikModel)(object)item;

            try
            {
                lock (locker)
                {
                    return database.Update(item);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Removes the row of table T whose primary key equals id and returns the number of rows
        /// deleted, which is 0 when no row matched.
        /// </summary>
        public int Delete<T>(int id) where T : class
        {
            lock (locker)
            {
                return database.Delete<T>(id);
            }
        }

        //Delete todas as imagens de gráficos e prints da base da treu, ao mesmo tempo apaga todas as referencias delas no banco
        public bool DeleteDatabasePictures()
        {
            // Ordering by Id descending and then taking LastOrDefault picks the image with the
            // lowest Id, and that image's folder stands for the folder of all pictures. For
            // example, "/fotos/a.jpg" yields "a.jpg", then "/fotos/", and every .jpg in that
            // folder is deleted.
            var imagensQuery = App.Database.Get<SPP_IMAGEM>().OrderByDescending(x => x.Id);
            var imagem = imagensQuery.LastOrDefault();
            if (imagem != null)
            {
                var caminhoArquivo = imagem.IMAGEM.Split('/').LastOrDefault();
                var PathFile = imagem.IMAGEM.Replace(caminhoArquivo, "");
                String[] files = Directory.GetFiles(PathFile, "*.jpg");
                foreach (String filePath in files)
                {
                    File.Delete(filePath);
                }
            }
            // A failed row delete sets the result to false, but the loop goes on with the
            // remaining rows.
            bool statusResult = true;
            foreach (var date in imagensQuery)
            {
                try
                {
                    App.Database.Delete<SPP_IMAGEM>(date.Id);
                }
                catch (Exception)
                {
                    statusResult = false;
                }
            }
            return statusResult;
        }

        /// <summary>
        /// Unlike Save, this inserts without looking at Id and returns the count of rows added.
        /// </summary>
        public int Insert<T>(T item) where T : class
        {
            lock (locker)
                return database.Insert(item);
        }

    }
}
