/*
 * Keeps string key/value pairs in the SQLite table "ResponseData". Repository takes the shared
 * lazy connection under DATABASE.locker and creates the table and its key index. Context hands out
 * a single Repository made on first use. Get, delete and save address rows by Key. CleanAsync
 * empties the table after calling FCM.Clean, and LoadPage calls it when the app level changes.
 */
using System;
using System.Threading.Tasks;
using SQLite;

namespace RenteRo
{
    public partial class DATABASE
    {
        [Table("ResponseData")]
        public class ResponseData
        {
            /// <summary>
            /// Key is the primary key, so there is at most one row per key.
            /// </summary>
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

                public Task<ResponseData> GetItemAsync(string Key)
                {
                    lock (locker)
                    {
                        return database.Table<ResponseData>().FirstOrDefaultAsync(x => x.Key == Key);
                    }
                }

                public Task<int> DeleteItemAsync(string Key)
                {
                    lock (locker)
                    {
                        return database.DeleteAsync<ResponseData>(Key);
                    }
                }

                /// <summary>
                /// Chooses between insert and update by first blocking on a lookup of the key. The
                /// update matches the row by its primary key, Key.
                /// </summary>
                public Task<int> SaveItemAsync(ResponseData Item)
                {
                    lock (locker)
                    {
                        var Cache = database.Table<ResponseData>().FirstOrDefaultAsync(x => x.Key == Item.Key).Result;
                        if (Cache == null)
                        {
                            return Task.FromResult(database.InsertAsync(Item).Result);
                        }
                        return database.UpdateAsync(Item);
                    }
                }


                /// <summary>
                /// FCM.Clean runs before the rows are deleted. The result is the number of rows
                /// removed.
                /// </summary>
                public async Task<int> CleanAsync()
                {
                    FCM.Clean();
                    return await database.DeleteAllAsync<ResponseData>();
                }

                private async Task _createTables()
                {
                    await database.CreateTableAsync<ResponseData>();
                    await database.CreateIndexAsync<ResponseData>(x => x.Key);
                }
            }

            /// <summary>
            /// The repository is built on the first access and the same one is returned from then
            /// on.
            /// </summary>
            public class Context
            {
                private static ResponseData.Repository _Repository { get; set; } = null;
                public static ResponseData.Repository Repository
                {
                    get
                    {
                        if (_Repository == null) { _Repository = new ResponseData.Repository(); }
                        return _Repository;
                    }
                }
            }
        }
    }
}
