// Stand-in for Xamarin.Auth (not served): Account, and AccountStore keeping the accounts of each service as JSON in a file
// of the app's data folder (LocalApplicationData/JalvaTro, beside the settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() : this(null, null) { }

        public Account(string username, IDictionary<string, string> properties = null)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public virtual string Username { get; set; }
        public virtual Dictionary<string, string> Properties { get; protected set; }
    }

    /// <summary>
    /// Unlike Xamarin.Auth's AccountStore, this stub has only Save and Delete and no
    /// FindAccountsForService to read accounts back. It writes them as plain JSON instead of to the
    /// platform's secure storage.
    /// </summary>
    public class AccountStore
    {
        static readonly object gate = new object();
        readonly string path;

        AccountStore(string path) { this.path = path; }

        static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "JalvaTro");

        public static AccountStore Create() => new AccountStore(Path.Combine(DataFolder, "accounts.json"));

        // The password locks the Android keystore on a device; here the file is the same either way.
        public static AccountStore Create(string password) => Create();

        Dictionary<string, List<Account>> Load() => File.Exists(path)
            ? JsonConvert.DeserializeObject<Dictionary<string, List<Account>>>(File.ReadAllText(path)) ?? new Dictionary<string, List<Account>>()
            : new Dictionary<string, List<Account>>();

        void Update(Action<Dictionary<string, List<Account>>> change)
        {
            lock (gate)
            {
                var services = Load();
                change(services);
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(path, JsonConvert.SerializeObject(services));
            }
        }

        public void Save(Account account, string serviceId) => Update(services =>
        {
            var accounts = services.TryGetValue(serviceId, out var found) ? found : services[serviceId] = new List<Account>();
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);
        });

        public void Delete(Account account, string serviceId) => Update(services =>
        {
            if (services.TryGetValue(serviceId, out var accounts))
                accounts.RemoveAll(a => a.Username == account.Username);
        });
    }
}
