using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// rensaRen's web client against the LanleTroServer stand-in.
    /// </summary>
    [Collection("GlobalState")]
    public class RensaRenWebTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public RensaRenWebTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task GetsComponentsAndDownloadsExtGeneralFile()
        {
            _server.WriteFile("components.json", "[{\"ComponentType\":10,\"Version\":\"7.2.5.0\"}]");
            _server.WriteFile("extgeneralfiles/ExtGeneralFiles.mpif", "package");

            using (var apiClient = ApiClient.CreateClient())
            {
                var component = (await apiClient.GetAllComponentsAsync()).Single();
                var fileInfo = (await apiClient.GetExtGeneralFileInfosAsync()).Single();
                var stream = await apiClient.DownloadExtGeneralFileAsync("ExtGeneralFiles.mpif");

                Assert.Equal(ComponentType.ExtGeneralFiles, component.ComponentType);
                Assert.Equal(new Version(7, 2, 5, 0), component.Version);
                Assert.Equal(".mpif", fileInfo.Extension);
                Assert.Equal("package", new StreamReader(stream).ReadToEnd());
            }
        }

        [Fact]
        public async Task GetsNews()
        {
            _server.WriteJson("news.json", new[] { new NewsDto { Id = 5000000000, Resource = "site", NameRu = "Новость", NameEn = "News", Url = "https://news.example/1" } });

            using (var apiClient = ApiClient.CreateClient())
            {
                var news = (await apiClient.GetNewsAsync(DateTime.Now)).Single();

                Assert.Equal(5000000000, news.Id);
                Assert.Equal("Новость", news.NameRu);
            }
        }

        [Fact]
        public async Task RefusedLicenceRequestEndsInApiException()
        {
            using (var apiClient = ApiClient.CreateClient(2))
            {
                var exception = await Assert.ThrowsAsync<ApiException>(() => apiClient.GetUserInfoAsync(new UserInfoRequestDto { UserId = 1, Token = "token" }));

                Assert.Equal(403, exception.StatusCode);
                Assert.False(string.IsNullOrEmpty(exception.Message));
            }
        }
    }
}
