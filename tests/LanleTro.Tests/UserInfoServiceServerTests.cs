using System.Threading.Tasks;
using LanleTroAPI.UserInfo;
using rensaRen.Web;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>The licence request of LanleTroAPI against the LanleTroServer stand-in, which refuses every licence</summary>
    [Collection("GlobalState")]
    public class UserInfoServiceServerTests : IClassFixture<ServerFixture>
    {
        [Fact]
        public async Task GetUserInfoResponseAsync_EndsInTheServersRefusal()
        {
            var exception = await Assert.ThrowsAsync<ApiException>(() => UserInfoService.GetUserInfoResponseAsync(1, "token"));

            Assert.Equal(403, exception.StatusCode);
        }
    }
}
