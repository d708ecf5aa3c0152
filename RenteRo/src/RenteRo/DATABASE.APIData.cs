/*
 * Keeps string key/value pairs in the table "APIData", which API uses to store the serialized
 * current office and each office's user token. It shares the connection and lock of DATABASE, and
 * Context returns one Repository made on first use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace RenteRo
{
    public partial class DATABASE
    {
        [Table("APIData")]
        public class APIData
        {
            [PrimaryKey, Unique]
            public string Key { get; set; }
            public string Value { get; set; }



            public class Repository
            {
                private SQLiteAsyncConnection database { get; set; }
                public Repository()
                {
                    lock (locker)
                    {
                        database = RenteRo.DATABASE.lazyInitializerAsync.Value;
                        Task.Run(() => _createTables()).Wait();
                    }
                }

                public Task<APIData> GetItemAsync(string Key)
                {
                    lock (locker)
                    {
                        return database.Table<APIData>().FirstOrDefaultAsync(x => x.Key == Key);
                    }
                }

                
                /// <summary>
                /// Key is the primary key, so the list holds at most one row.
                /// </summary>
                public Task<List<APIData>> GetItemsAsync(string Key)
                {
                    lock (locker)
                    {
                        return database.Table<APIData>().Where(x => x.Key == Key).ToListAsync();
                    }
                }
                    

                /// <summary>
                /// Deletes by primary key and returns 0 when no row has that key.
                /// </summary>
                public Task<int> DeleteItemAsync(string Key)
                {
                    lock (locker)
                    {
                        return database.DeleteAsync<APIData>(Key);
                    }
                }

                /// <summary>
                /// InsertOrReplace swaps out any row with the same Key as a whole, so saving needs
                /// no prior lookup.
                /// </summary>
                public Task<int> SaveItemAsync(APIData Item)
                {
                    lock (locker)
                    {
                        return database.InsertOrReplaceAsync(Item);
                    }
                }

                private async Task _createTables()
                {
                    await database.CreateTableAsync<APIData>();
                    await database.CreateIndexAsync<APIData>(x => x.Key);
                }

            }

             /// <summary>
             /// The repository is made on the first read and reused after that.
             /// </summary>
             public class Context
            {
                private static APIData.Repository _Repository { get; set; } = null;
                public static APIData.Repository Repository
                {
                    get
                    {
                        if (_Repository == null) { _Repository = new APIData.Repository(); }
                        return _Repository;
                    }
                }
            }
        }
    }
}
