using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Json;

namespace Velnelor.Desktop.Tests.Client;

public class MapperTests
{
    [Fact]
    public void MapsAUserAndADocumentResponseIntoTheModel()
    {
        var user = JsonHelper.Deserialize<UserResponse>("""
            {"links":[{"rel":"self","href":"http://h/api/users/12345"},{"rel":"hub","href":"http://h/api/hub"},
                      {"rel":"offline-items","href":"http://h/api/users/12345/offline-items"}],
             "profile":{"personal":{"firstName":"Alice","surname":"Smith","displayName":"Alice Smith"},"contacts":[]},
             "membership":{"workspaces":[{"title":"Apollo","type":"workspace","links":[
                {"rel":"self","href":"http://h/api/workspaces/1"},{"rel":"documentLibrary","href":"http://h/api/workspaces/1/folders/root"}]}]},
             "internationalisation":{"timeZone":"Europe/London","utcOffset":0}}
            """).Map();
        var document = JsonHelper.Deserialize<DocumentResponse>("""
            {"title":"Plan","extension":"docx","mimeType":"application/msword","size":12,"version":3,
             "created":"2026-01-02T03:04:05Z","updated":"Tue, 10 Mar 2026 12:59:04 GMT",
             "workspace":{"title":"Apollo","links":[{"rel":"self","href":"http://h/api/workspaces/1"}]},
             "actors":[{"rel":"owner","name":"Bob","links":[{"rel":"self","href":"http://h/api/users/67890"}]}],
             "links":[{"rel":"self","href":"http://h/api/documents/7"},{"rel":"content","href":"http://h/api/documents/7/content","title":"plan.docx"},
                      {"rel":"create-version","href":"http://h/api/documents/7/versions"}]}
            """).Map();

        Assert.Equal("Alice Smith", user.DisplayName);
        Assert.Equal("12345", user.GetPartialSelfUri.Split('/').Last());
        Assert.Equal(new Uri("http://h/api/hub"), user.PushLink);
        Assert.Equal(new Uri("http://h/api/workspaces/1/folders/root"), user.Workspaces.Single().DocumentLibraryLink);
        Assert.Equal("plan.docx", document.FileName);
        Assert.Equal(new DateTime(2026, 3, 10, 12, 59, 4), document.Updated);
        Assert.Equal("Bob", document.Owner.Name);
        Assert.True(document.Map().FileName == "plan.docx" && document.Map().Version == 3);
    }
}
