/*
 * Checks that ApiClient fetches and deserialises news from the local LanleTroServer process, whose
 * news.json the test writes through ServerFixture. The GlobalState collection keeps the test from
 * running in parallel with other tests that change the same base-address registry setting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using rensaRen.Web;
using rensaRen.Web.Dto;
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
        public async Task GetsNews()
        {
            // The Id 5000000000 is wider than Int32, so the round trip checks that it stays a
            // 64-bit value. The Cyrillic name checks that text keeps its characters.
            _server.WriteJson("news.json", new[] { new NewsDto { Id = 5000000000, Resource = "site", NameRu = "Новость", NameEn = "News", Url = "https://news.example/1" } });

            using (var apiClient = ApiClient.CreateClient())
            {
                var news = (await apiClient.GetNewsAsync(DateTime.Now)).Single();

                Assert.Equal(5000000000, news.Id);
                Assert.Equal("Новость", news.NameRu);
            }
        }
    }
}
