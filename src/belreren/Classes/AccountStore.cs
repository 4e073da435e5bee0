using System.Collections.Generic;
using System.IO;
using libmpv;

namespace belreren.Classes
{
    /// <summary>
    /// Loads and saves the account library: one JSON list in the settings' storage directory.
    /// </summary>
    public static class AccountStore
    {
        /// <summary>
        /// The library lives in this one file name inside whatever directory the caller passes.
        /// </summary>
        public const string FileName = "accounts.json";

        public static List<Account> Load(string directory)
        {
            var path = Path.Combine(directory, FileName);
            // A missing file is an empty library, not an error.
            if (!File.Exists(path))
                return new List<Account>();
            using (var fileStream = File.OpenRead(path))
            {
                // A file holding JSON null also gives an empty list, so Load never returns null.
                return Json.JsonSerializer.DeserializeObject<List<Account>>(fileStream) ?? new List<Account>();
            }
        }

        public static void Save(string directory, List<Account> accounts)
        {
            Directory.CreateDirectory(directory);
            // File.Create truncates an existing file, so every save rewrites the whole list.
            using (var fileStream = File.Create(Path.Combine(directory, FileName)))
            {
                Json.JsonSerializer.SerializeObject(fileStream, accounts);
            }
        }
    }
}
