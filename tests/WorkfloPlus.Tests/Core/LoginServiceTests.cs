/*
 * Covers access token handling against the fake server. A sign-in stores its token in both secure
 * storage and app state, and a 401 triggers a refresh-token grant and a single retry of the same
 * call. A team name containing a space is requested percent-encoded. A refused refresh ends the
 * session with a forced logout message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Core
{
    [Collection("Core")]
    public class LoginServiceTests
    {
        [Fact]
        public async Task Sign_in_stores_the_token_and_a_401_refreshes_it_and_retries_the_same_call()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            var signedIn = await core.Resolve<ISecureStorageService>().LoadAccessToken();
            Assert.Equal(core.Resolve<IAppState>().AccessToken.AccessToken, signedIn.AccessToken);

            // Clearing the server's accepted access tokens makes the next bearer call fail with
            // 401 while the stored refresh token stays redeemable.
            core.Server.RejectIssuedAccessTokens();
            // Requests logged before this point belong to sign-in and are skipped when checking
            // the call order.
            var before = core.Server.Requests.Count;
            var result = await core.Resolve<ISyncSettingsService>().Sync(CancellationToken.None);

            Assert.True(result.WasSuccessful);
            var refreshed = await core.Resolve<ISecureStorageService>().LoadAccessToken();
            Assert.NotEqual(signedIn.AccessToken, refreshed.AccessToken);
            Assert.Equal(refreshed.AccessToken, core.Resolve<IAppState>().AccessToken.AccessToken);
            var calls = core.Server.Requests.Skip(before).ToList();
            // The order shows the refresh falls between the rejected call and its retry, and that
            // only one refresh and one retry are made.
            Assert.Equal(new[] { "GET /teamsettings/v1/", "POST /connect/token", "GET /teamsettings/v1/" }, calls.Select(r => $"{r.Method} {r.PathAndQuery}"));
            Assert.Contains("grant_type=refresh_token", calls[1].Body);
            Assert.Contains("refresh_token=" + signedIn.RefreshToken, calls[1].Body);
            // The retry carries the newly issued token, not the rejected one.
            Assert.Equal(refreshed.AccessToken, calls[2].Bearer);
        }

        [Fact]
        public async Task A_team_whose_name_has_a_space_is_looked_up_under_that_name()
        {
            using var core = new CoreFixture();
            // This route matches only the encoded path; any other spelling of the name would find
            // no route and get the fake server's 404.
            core.Server.On("GET", "/api/team/public/acme%20north", (r, b) => FakeServer.Json(new { Name = "acme north", LocalOptions = new { } }));

            var team = await core.Resolve<ILoginService>().LoadPublicTeamConfig("acme north", new Uri(FakeServer.BaseUrl), CancellationToken.None);

            Assert.Equal("acme north", team?.Name);
        }

        [Fact]
        public async Task A_401_whose_refresh_is_refused_ends_the_session()
        {
            using var core = new CoreFixture();
            await core.SignInAsync();
            ForceLogoutMessage logout = null;
            core.Resolve<IEventMessenger>().Subscribe<ForceLogoutMessage>(m => logout = m);
            core.Server.RejectIssuedAccessTokens();
            // Put before the built-in token route, so every refresh attempt is refused with
            // invalid_grant.
            core.Server.On("POST", "/connect/token", (r, b) => FakeServer.Error(System.Net.HttpStatusCode.BadRequest, "invalid_grant"));

            var result = await core.Resolve<ISyncSettingsService>().Sync(CancellationToken.None);

            // The refused refresh surfaces as Forbidden, and the logout message is flagged as an
            // expired session.
            Assert.Equal(ApiResultStatus.Forbidden, result.Status);
            Assert.True(logout?.SessionExpired);
        }
    }
}
