using Microsoft.Extensions.DependencyInjection;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Core.LoggingAndIoC;
using Velnelor.StubServer;

namespace Velnelor.Desktop.Tests.Client;

public class ApiAgainstStubServerTests
{
    private class MemoryCredentialsStore : ICredentialsStore
    {
        private Credentials _credentials;
        public void SaveCredentials(Credentials credentials) => _credentials = credentials;
        public Credentials GetStoredCredentials() => _credentials;
        public void DeleteCredentials() => _credentials = null;
    }

    private class ClientContainer : ModernDesktopContainer
    {
        protected override void ConfigureServices(ServiceCollection services)
        {
            base.ConfigureServices(services);
            services.AddSingleton<ICredentialsStore, MemoryCredentialsStore>();
        }
    }

    [Fact]
    public async Task SignsInWithACodeFollowsTheEntryPointToTheUserAndReadsADocument()
    {
        var server = await StubServerHost.StartAsync();
        var baseUrl = server.BaseUrl();
        Environment.SetEnvironmentVariable("VELNELOR_Velnelor__Api__ApiHost", baseUrl + "/api");
        Environment.SetEnvironmentVariable("VELNELOR_Velnelor__Api__LoginHost", baseUrl + "/login");
        ModernDesktopContainer.Dispose();
        new ClientContainer().Initialise();
        try
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var signInPage = ModernDesktopContainer.ResolveInstance<Velnelor.Desktop.Common.Configuration.IConfiguration>().AuthorisationFormURI;
            var redirect = (await http.GetAsync(signInPage + "&user=12345")).Headers.Location!;
            var code = System.Web.HttpUtility.ParseQueryString(redirect.Query)["code"];

            ModernDesktopContainer.ResolveInstance<ICredentialsManager>().GetCredentialsForCodeAndSave(code);
            var api = ModernDesktopContainer.ResolveInstance<IVelnelorApiFacade>();
            var user = api.Get<UserResponse>(new Uri(api.Entry().Location)).Entity.Map();
            var plan = server.State().Docs.Values.Single(d => d.Title == "Project Plan");
            var document = api.Get<DocumentResponse>(new Uri($"{baseUrl}/api/documents/{plan.Id}")).Entity.Map();

            Assert.Equal("Alice Example", user.DisplayName);
            Assert.Equal("Project Plan", document.Title);
            Assert.NotNull(document.CreateVersionLink);
        }
        finally
        {
            ModernDesktopContainer.Dispose();
            await server.StopAsync();
        }
    }
}
