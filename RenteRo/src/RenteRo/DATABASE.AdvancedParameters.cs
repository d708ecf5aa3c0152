/*
 * Stores typed values (string, date or decimal) attached to an owner and a key. The owner is
 * identified by its runtime type's full name and its numeric Id. The constructor derives RefName
 * and RefId from an IAdvancedParameters instance, and Repository finds rows by the triple of
 * RefName, RefId and Key. The auto-increment Id only identifies the row, and SaveItemAsync copies
 * the existing row's Id so that saving the same triple again updates the row instead of adding
 * one.
 */
using System;
using System.Threading.Tasks;
using SQLite;

namespace RenteRo
{
    public partial class DATABASE
    {
        /// <summary>
        /// Any object with an Id can own parameters. Because its type name is part of the lookup,
        /// two types sharing an Id do not collide.
        /// </summary>
        public interface IAdvancedParameters
        {
            long Id { get; }
        }

        [Table("AdvancedParameters")]
        public class AdvancedParameters
        {
            [PrimaryKey, Unique, AutoIncrement]
            public long Id { get; set; }
            public string RefName { get; set; }
            public long RefId { get; set; }
            public string Key { get; set; }

            public string StringValue { get; set; }
            public DateTime? DateTimeValue { get; set; }
            public decimal? DecimalValue { get; set; }

            public AdvancedParameters() { }
            /// <summary>
            /// Example: APILevelComparer with Id 0 and key "AppLevel" gives RefName
            /// "RenteRo.LoadPage+APILevelComparer" and RefId 0.
            /// </summary>
            public AdvancedParameters(IAdvancedParameters instance, string key)
            {
                Key = key;
                RefId = instance.Id;
                RefName = instance.GetType().FullName;
            }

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
                /// <summary>
                /// A null owner returns a task that completes with null, without querying.
                /// </summary>
                public Task<DATABASE.AdvancedParameters> GetItemAsync(IAdvancedParameters instance, string key)
                {
                    if (instance == null)
                    {
                        return Task<AdvancedParameters>.Factory.StartNew(() => { return null; });
                    }
                    lock (locker)
                    {
                        var RefName = instance.GetType().FullName;
                        return database.Table<AdvancedParameters>().FirstOrDefaultAsync(x => x.RefName == RefName && x.RefId == instance.Id && x.Key == key);
                    }
                }
                /// <summary>
                /// If the triple is absent, the row is inserted and the auto-increment assigns Id.
                /// Otherwise the stored Id is reused and every column is overwritten from item,
                /// including null values.
                /// </summary>
                public Task<int> SaveItemAsync(AdvancedParameters item)
                {
                    lock (locker)
                    {
                        var curentItem = database.Table<AdvancedParameters>().FirstOrDefaultAsync(x => x.RefName == item.RefName && x.RefId == item.RefId && x.Key == item.Key).Result;
                        if (curentItem == null)
                        {
                            return database.InsertAsync(item);
                        }
                        item.Id = curentItem.Id;
                        return database.UpdateAsync(item);
                    }
                }

                /// <summary>
                /// Adds a separate index on each column of the lookup triple.
                /// </summary>
                private async Task _createTables()
                {
                    await database.CreateTableAsync<AdvancedParameters>();
                    await database.CreateIndexAsync<AdvancedParameters>(x => x.RefName);
                    await database.CreateIndexAsync<AdvancedParameters>(x => x.RefId);
                    await database.CreateIndexAsync<AdvancedParameters>(x => x.Key);
                }
            }

            public class Context
            {
                private static AdvancedParameters.Repository _Repository { get; set; } = null;
                public static AdvancedParameters.Repository Repository
                {
                    get
                    {
                        if (_Repository == null) { _Repository = new AdvancedParameters.Repository(); }
                        return _Repository;
                    }
                }
            }
        }
    }
}
