/*
 * Describes an office server and keeps the selected one as the static Current, persisted in
 * APIData. On first read, the getter loads the serialized record under "APICurrent" and attaches
 * the token stored under "UserToken_<Id>". The setter saves the record and reloads that token.
 * TokenSave and TokenReset write and clear the token of the current office, so Current must be set
 * before calling them.
 */
using System;
using System.Threading.Tasks;

namespace RenteRo
{
    public class API
    {
        /// <summary>
        /// The enum names are used as the stored key strings.
        /// </summary>
        private enum Key
        {
            APICurrent,
            UserToken
        }

        /// <summary>
        /// LoadPage compares this with the stored level, and raising it clears the response cache
        /// once.
        /// </summary>
        public static readonly int AppLevel = 30;
        /// <summary>
        /// IsDefault marks this entry, and LoadPage treats it as "no office chosen".
        /// </summary>
        public static API Default = new API()
        {
            HostDisplayName = "ROBOT",
            Host = "robot.example",
            SSL = true,
            ApiKey = "YOUR_API_KEY",
            Version = "1",
            IsDefault = true
        };

        private static API _Current = null;
        
        public static API Current
        {
            get
            {
                if (_Current != null) { return _Current; }
                // Blocks on the database read. When nothing is stored it returns null without
                // caching, so the next read queries again.
                var Cached = DATABASE.APIData.Context.Repository.GetItemAsync(Key.APICurrent.ToString()).Result;
                if (Cached == null) { return null; }
                _Current = Newtonsoft.Json.JsonConvert.DeserializeObject<API>(Cached.Value);
                // The token from the office's own row replaces any token the JSON held, and
                // becomes null if no row exists.
                _Current.UserToken = DATABASE.APIData.Context.Repository.GetItemAsync($"{Key.UserToken}_{_Current.Id}").Result?.Value;
                return _Current;
            }
            set
            {
                DATABASE.APIData.Context.Repository.SaveItemAsync(new DATABASE.APIData()
                {
                    Key = Key.APICurrent.ToString(),
                    Value = Newtonsoft.Json.JsonConvert.SerializeObject(value)
                });
                // _Current is assigned before the token lookup because _TokenKey reads its Id. For
                // example, office Id 7 reads "UserToken_7".
                _Current = value;
                _Current.UserToken = DATABASE.APIData.Context.Repository.GetItemAsync(_TokenKey).Result?.Value;
            }
        }

        /// <summary>
        /// Needs _Current to be set, since it reads _Current.Id.
        /// </summary>
        private static string _TokenKey
        {
            get { return $"{Key.UserToken}_{_Current.Id}"; }
        }
        public static async Task TokenReset()
        {
            await DATABASE.APIData.Context.Repository.DeleteItemAsync(_TokenKey);
            _Current.UserToken = null;
        }
        public static async Task TokenSave(string value)
        {
            await DATABASE.APIData.Context.Repository.SaveItemAsync(new DATABASE.APIData()
            {
                Key = _TokenKey,
                Value = value
            });
            _Current.UserToken = value;
        }
        

        public string HostDisplayName { get; set; }
        public string Description { get; set; }
        public bool SSL { get; set; }
        public string Host { get; set; }
        public string Version { get; set; }
        public string ApiKey { get; set; }
        public string UserToken { get; set; }
        public bool IsDefault { get; set; }
        public int Id { get; set; }
        public string Icon { get; set; }
        public bool IsOldVersion { get; set; }
    }
}
