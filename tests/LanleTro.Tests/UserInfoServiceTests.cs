/*
 * Checks the licence rules of LanleTroAPI's UserInfoService. IsFunctionBought is tested over user
 * infos built in memory, IsFunctionBought and GetUserInfoResponseFromHash over a cache string set
 * through Variables.UserInfoHash, and IsUserBlocked over the three blocking flags. The constructor
 * records the existing HKCU\LanleTro\UserInfoHash value. Dispose restores that value, or deletes
 * it and then removes the LanleTro key if the key is left with no values or subkeys.
 */
using System;
using System.Collections.Generic;
using LanleTroAPI;
using LanleTroAPI.UserInfo;
using Microsoft.Win32;
using rensaRen.Web.Dto;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// The licence checks of LanleTroAPI as plug-ins call them: the rules over a user info in memory, and over the licence
    /// cache kept in HKCU\LanleTro\UserInfoHash only without a cache and with a damaged one.
    /// </summary>
    [Collection("GlobalState")]
    public class UserInfoServiceTests : IDisposable
    {
        private readonly object _previousUserInfoHash;

        public UserInfoServiceTests()
        {
            using (var key = Registry.CurrentUser.OpenSubKey("LanleTro"))
                _previousUserInfoHash = key?.GetValue("UserInfoHash");
        }

        public void Dispose()
        {
            if (_previousUserInfoHash != null)
            {
                // The key already held a value, so it is kept and nothing further is deleted.
                Variables.UserInfoHash = _previousUserInfoHash.ToString();
                return;
            }

            bool empty;
            using (var key = Registry.CurrentUser.OpenSubKey("LanleTro", true))
            {
                key?.DeleteValue("UserInfoHash", false);
                // This is read while the key is still open; an absent key counts as not empty, so
                // nothing is deleted.
                empty = key != null && key.ValueCount == 0 && key.SubKeyCount == 0;
            }

            if (empty)
                Registry.CurrentUser.DeleteSubKey("LanleTro", false);
        }

        /// <summary>
        /// Dates are relative to now, so the cases hold whenever the tests run. For example, (-10,
        /// 10) spans from ten days back to ten days ahead.
        /// </summary>
        private static SubscribeLicenseInfoDto Subscription(int startDays, int endDays, bool corporate = false) =>
            new SubscribeLicenseInfoDto
            {
                IsCorporate = corporate,
                StartDate = DateTime.Now.AddDays(startDays),
                EndDate = DateTime.Now.AddDays(endDays)
            };

        private static UserInfoResponseDto User(SubscribeLicenseInfoDto subscription = null, SingleFunctionLicenseInfoDto single = null,
            bool blockedByToken = false)
        {
            var userInfo = new UserInfoResponseDto { Email = "user@test", IsBlockedByToken = blockedByToken };
            if (subscription != null) userInfo.SubscribeLicenses.Add(subscription);
            if (single != null) userInfo.SingleFunctionLicenses.Add(single);
            return userInfo;
        }

        /// <summary>
        /// Each case gives a description, a user info, the product version asked for and the
        /// expected answer for the function FragHatch. The description becomes the assertion
        /// message.
        /// </summary>
        public static IEnumerable<object[]> LicenceCases()
        {
            var single = new SingleFunctionLicenseInfoDto { FunctionName = "FragHatch", ProductVersion = "2019" };
            yield return new object[] { "personal subscription in its dates", User(Subscription(-10, 10)), "2019", true };
            yield return new object[] { "personal subscription not started", User(Subscription(5, 40)), "2019", false };
            yield return new object[] { "personal subscription ended", User(Subscription(-40, -5)), "2019", false };
            yield return new object[] { "corporate subscription is skipped", User(Subscription(-10, 10, true)), "2019", false };
            yield return new object[] { "single licence, its version", User(single: single), "2019", true };
            yield return new object[] { "single licence, other version", User(single: single), "2018", false };
            // This user has both a current subscription and a matching single licence, yet is
            // expected to be refused, so blocking outweighs both.
            yield return new object[] { "blocked user", User(Subscription(-10, 10), single, blockedByToken: true), "2019", false };
        }

        [Theory]
        [MemberData(nameof(LicenceCases))]
        public void IsFunctionBought_FollowsTheLicenceRules(string description, UserInfoResponseDto userInfo, string version, bool expected)
        {
            // Assert.True with a message is used so that a failure names the case.
            Assert.True(expected == UserInfoService.IsFunctionBought("FragHatch", version, userInfo), description);
        }

        [Theory]
        [InlineData("")]
        [InlineData("no licence cache")]
        public void IsFunctionBought_WithoutOrWithDamagedCache_IsFalse(string userInfoHash)
        {
            // Both an empty string and a string that is not a valid cache must give no user info
            // and no licence.
            Variables.UserInfoHash = userInfoHash;

            Assert.Null(UserInfoService.GetUserInfoResponseFromHash());
            Assert.False(UserInfoService.IsFunctionBought("FragHatch", "2019"));
        }

        /// <summary>
        /// The token block counts only when IgnoreBlockByToken is false, while the admin block
        /// counts either way. For example, (true, true, false) is not blocked and (false, false,
        /// true) is.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, false)]
        [InlineData(true, false, false, true)]
        [InlineData(true, true, false, false)]
        [InlineData(true, true, true, true)]
        [InlineData(false, false, true, true)]
        public void IsUserBlocked_ByTokenAndAdmin(bool byToken, bool ignoreByToken, bool byAdmin, bool expected)
        {
            var userInfo = new UserInfoResponseDto { IsBlockedByToken = byToken, IgnoreBlockByToken = ignoreByToken, IsBlockedByAdmin = byAdmin };

            Assert.Equal(expected, UserInfoService.IsUserBlocked(userInfo));
        }
    }
}
