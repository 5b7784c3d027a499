/*
 * Keeps Xamarin.Auth accounts as a JSON list in Xamarin.Essentials SecureStorage under one key per
 * service id. Reads treat an unreadable value as an empty list, and saves replace any account with
 * the same username. A one-time migration merges accounts from another source into the stored
 * list, guarded by a stored flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;

public class SecureStorageAccountStore
{
    public static async Task SaveAsync(Account account, string serviceId)
    {
        var accounts = await FindAccountsForServiceAsync(serviceId);
        // Matching by username means that saving an existing user again leaves a single entry
        // holding the newest data.
        accounts.RemoveAll(a => a.Username == account.Username);
        accounts.Add(account);
        var serializedAccounts = JsonConvert.SerializeObject(accounts);
        try
        {
            await SecureStorage.SetAsync(serviceId, serializedAccounts);
        }
        catch { }
        await FindAccountsForServiceAsync(serviceId);
    }
    public static void Delete(string serviceId)
    {
        SecureStorage.Remove(serviceId);
    }
    public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
    {
        var serializedAccounts = await SecureStorage.GetAsync(serviceId);
        try
        {
            return JsonConvert.DeserializeObject<List<Account>>(serializedAccounts);
        }
        catch { }
        return new List<Account>();
    }
    public static async Task MigrateAllAccountsAsync(string serviceId, IEnumerable<Account> accountStoreAccounts)
    {
        if (await SecureStorage.GetAsync("XamarinAuthAccountStoreMigrated") == "1")
            return;
        // The flag is set before the merge runs, so a failure during the merge is not retried on a
        // later call.
        await SecureStorage.SetAsync("XamarinAuthAccountStoreMigrated", "1");

        var accounts = await FindAccountsForServiceAsync(serviceId);
        foreach (var account in accountStoreAccounts)
        {
            if (!accounts.Any(a => a.Username == account.Username))
                accounts.Add(account);
        }
        var serializedAccounts = JsonConvert.SerializeObject(accounts);
        await SecureStorage.SetAsync(serviceId, serializedAccounts);
    }
}
