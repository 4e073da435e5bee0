/*
 * Checks that AccountStore saves an account list to a file in a temporary folder and reads it back
 * intact, and that it refuses a corrupt file. Each test instance gets its own folder name, and
 * Dispose deletes that folder afterwards, so runs never see each other's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using belreren.Classes;
using Xunit;

namespace belreren.Tests
{
    public class AccountStoreTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps parallel tests apart. The folder is not created here,
        /// so the first Load starts from a missing folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "belreren-accounts-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, and a test that never saves leaves
            // none.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedLibraryLoadsBackInOrder()
        {
            var library = AccountStore.Load(dir);
            // Loading from a folder that does not exist yet gives an empty list, not an error.
            Assert.Empty(library);

            library.Add(new Account { Name = "Xtream", Address = "http://127.0.0.1:8080", Username = "u", Password = "p", ForceUserAgent = true });
            library.Add(new Account { Name = "Stalker", Address = "http://127.0.0.1:8080/c/", Mac = "00:1A:79:00:00:01" });
            AccountStore.Save(dir, library);

            var loaded = AccountStore.Load(dir);
            // The saved order has to survive the round trip: Xtream first, Stalker second.
            Assert.Equal(new[] { "Xtream", "Stalker" }, loaded.ConvertAll(a => a.Name));
            Assert.Equal("p", loaded[0].Password);
            Assert.True(loaded[0].ForceUserAgent);
            Assert.Equal("00:1A:79:00:00:01", loaded[1].Mac);
        }

        [Fact]
        public void BrokenFileIsReportedNotReadAsEmpty()
        {
            Directory.CreateDirectory(dir);
            // Text that is not a JSON list, written under the store's own file name.
            File.WriteAllText(Path.Combine(dir, AccountStore.FileName), "{ not a list");

            Assert.ThrowsAny<Exception>(() => AccountStore.Load(dir));
        }
    }
}
