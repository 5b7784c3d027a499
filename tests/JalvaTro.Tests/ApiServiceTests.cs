using System;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using MvvmCross;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The app's own API services (resolved as the app registers them) and MyRestClient against the server stand-in:
    /// a token the server no longer accepts, on a call for the Labour section (101) of diary 10 in project 1.
    /// </summary>
    [Collection("app")]
    public class ApiServiceTests
    {
        readonly AppFixture app;

        public ApiServiceTests(AppFixture app) { this.app = app; }

        static T Get<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        static DateTime Day(int daysAgo) => DateTime.UtcNow.Date.AddDays(-daysAgo);

        /// <summary>Signed in, with the user's database opened the way the app opens it (Home's SelectProjectCommand).</summary>
        async Task<Diary> MainBuilding()
        {
            await (await app.SignedInHome()).SelectProjectCommand.ExecuteAsync();
            await app.Home();
            return await Get<IDiaryService>().GetDiaryAsync(1, 10, RequiredDataSource.Server);
        }

        async Task<Section> Labour()
        {
            var diary = await MainBuilding();
            var section = (await Get<ISectionService>().GetSectionsListAsync(diary, RequiredDataSource.Server)).Single(s => s.Id == 101);
            Assert.Equal(10, section.Diary.Id);
            return section;
        }

        [Fact]
        public async Task ATokenTheServerNoLongerAcceptsIsRenewedByOneSignInAndTheCallRetried()
        {
            await app.OnUiThread();
            var section = await Labour();
            var old = await Get<IAuthenticationService>().GetToken();
            var user = app.Server.Store.Users.Single(u => u.Token == old);
            app.Server.Store.RenewToken(user.Id);

            var header = await Get<ILabourApiService>().GetLaboursAsync(section, Day(1));

            Assert.Equal("Shift A", header.Description);
            Assert.Equal(user.Token, await Get<IAuthenticationService>().GetToken());
            Assert.NotEqual(old, user.Token);
        }
    }
}
