using System;
using System.Collections.Generic;
using LanleTroAPI;
using LanleTroAPI.UserInfo;
using Microsoft.Win32;
using Newtonsoft.Json;
using rensaRen;
using rensaRen.Web.Dto;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// The licence checks of LanleTroAPI as plug-ins call them: over the licence cache kept in
    /// HKCU\LanleTro\UserInfoHash, and the licence request against the stand-in server.
    /// </summary>
    [Collection("GlobalState")]
    public class UserInfoServiceTests : IDisposable
    {
        public void Dispose()
        {
            bool empty;
            using (var key = Registry.CurrentUser.OpenSubKey("LanleTro", true))
            {
                key?.DeleteValue("UserInfoHash", false);
                empty = key != null && key.ValueCount == 0 && key.SubKeyCount == 0;
            }

            if (empty)
                Registry.CurrentUser.DeleteSubKey("LanleTro", false);
        }

        /// <summary>The cache as the program writes it: the response as JSON, encrypted as in Helpers.EncryptUserInfo</summary>
        private static void StoreLicenceCache(UserInfoResponseDto userInfo)
        {
            var json = JsonConvert.SerializeObject(userInfo, Formatting.None);
            Variables.UserInfoHash = Crypto.Encrypt(json, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 3, "IV_PLACEHOLDER16", 256);
        }

        private static SubscribeLicenseInfoDto Subscription(int startDays, int endDays, bool corporate = false) =>
            new SubscribeLicenseInfoDto
            {
                IsCorporate = corporate,
                StartDate = DateTime.Now.AddDays(startDays),
                EndDate = DateTime.Now.AddDays(endDays)
            };

        private static UserInfoResponseDto User(SubscribeLicenseInfoDto subscription = null, SingleFunctionLicenseInfoDto single = null,
            bool blockedByToken = false, bool blockedByAdmin = false)
        {
            var userInfo = new UserInfoResponseDto { Email = "user@test", IsBlockedByToken = blockedByToken, IsBlockedByAdmin = blockedByAdmin };
            if (subscription != null) userInfo.SubscribeLicenses.Add(subscription);
            if (single != null) userInfo.SingleFunctionLicenses.Add(single);
            return userInfo;
        }

        public static IEnumerable<object[]> LicenceCases()
        {
            var single = new SingleFunctionLicenseInfoDto { FunctionName = "FragHatch", ProductVersion = "2019" };
            yield return new object[] { "personal subscription in its dates", User(Subscription(-10, 10)), "2019", true };
            yield return new object[] { "personal subscription not started", User(Subscription(5, 40)), "2019", false };
            yield return new object[] { "personal subscription ended", User(Subscription(-40, -5)), "2019", false };
            yield return new object[] { "corporate subscription is skipped", User(Subscription(-10, 10, true)), "2019", false };
            yield return new object[] { "single licence, its version", User(single: single), "2019", true };
            yield return new object[] { "single licence, other version", User(single: single), "2018", false };
            yield return new object[] { "no licence", User(), "2019", false };
            yield return new object[] { "blocked by token", User(Subscription(-10, 10), single, blockedByToken: true), "2019", false };
            yield return new object[] { "blocked by admin", User(Subscription(-10, 10), single, blockedByAdmin: true), "2019", false };
        }

        [Theory]
        [MemberData(nameof(LicenceCases))]
        public void IsFunctionBought_ReadsTheLicenceCache(string description, UserInfoResponseDto userInfo, string version, bool expected)
        {
            StoreLicenceCache(userInfo);

            Assert.True(expected == UserInfoService.IsFunctionBought("FragHatch", version), description);
        }

        [Fact]
        public void IsFunctionBought_WithoutCache_IsFalse()
        {
            Variables.UserInfoHash = string.Empty;

            Assert.False(UserInfoService.IsFunctionBought("FragHatch", "2019"));
        }

        [Theory]
        [InlineData(false, false, false, false)]
        [InlineData(true, false, false, true)]
        [InlineData(true, true, false, false)]
        [InlineData(true, true, true, true)]
        [InlineData(false, false, true, true)]
        [InlineData(false, true, true, true)]
        public void IsUserBlocked_ByTokenAndAdmin(bool byToken, bool ignoreByToken, bool byAdmin, bool expected)
        {
            var userInfo = new UserInfoResponseDto { IsBlockedByToken = byToken, IgnoreBlockByToken = ignoreByToken, IsBlockedByAdmin = byAdmin };

            Assert.Equal(expected, UserInfoService.IsUserBlocked(userInfo));
        }

        [Fact]
        public void GetUserInfoResponseFromHash_ReadsBackWhatWasStored()
        {
            StoreLicenceCache(User(Subscription(-10, 10), new SingleFunctionLicenseInfoDto { FunctionName = "FragHatch", ProductVersion = "2019" }));

            var userInfo = UserInfoService.GetUserInfoResponseFromHash();

            Assert.Equal("user@test", userInfo.Email);
            Assert.Single(userInfo.SubscribeLicenses);
            Assert.Equal("FragHatch", Assert.Single(userInfo.SingleFunctionLicenses).FunctionName);
        }

        [Fact]
        public void GetUserInfoResponseFromHash_DamagedHash_GivesNothing()
        {
            StoreLicenceCache(User());
            Variables.UserInfoHash = Variables.UserInfoHash.Substring(0, Variables.UserInfoHash.Length / 2) + "x";

            Assert.Null(UserInfoService.GetUserInfoResponseFromHash());
        }
    }
}
