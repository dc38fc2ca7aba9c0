/*
 * Runs PnFirebase against an in-memory SignInService that xUnit builds anew for each test, holding
 * a verified account with a pn_uuid and an unverified one without. The tests check that sign-in
 * and refresh store the returned tokens only on success and that a failure keeps the earlier ones.
 * They also check that a refresh callback receives the token URL and JSON body and that its reply
 * is stored. The claim checks are tested on the stored id token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PnFirebaseAuthLib.Tools;
using Stubs;
using Xunit;

namespace PnFirebaseAuthLib.Tests
{
    public class PnFirebaseTests
    {
        private const string Key = "test-key";
        private readonly HttpClient client;

        public PnFirebaseTests()
        {
            var service = new SignInService(Key);
            service.AddAccount("verified@example.com", "pass1", true, "uuid-1");
            service.AddAccount("unverified@example.com", "pass2", false, null);
            client = new HttpClient(service);
        }

        [Fact]
        public async Task LoginWithPasswordStoresTokensOnlyOnSuccess()
        {
            var firebase = new PnFirebase(Key, client);
            var response = await firebase.LoginWithPassword("verified@example.com", "pass1", CancellationToken.None);
            Assert.Equal(response.idToken, firebase.GetIdToken());
            Assert.Equal(response.refreshToken, firebase.GetRefreshToken());
            Assert.Equal("verified@example.com", SimpleJWTDecoder.getPayload(firebase.GetIdToken()).pn_email);

            var failed = new PnFirebase(Key, client);
            // The service answers a wrong password with 400; ThrowsAsync demands exactly
            // Exception, and the message names only the status, not the service's INVALID_PASSWORD
            // code.
            var error = await Assert.ThrowsAsync<Exception>(() => failed.LoginWithPassword("verified@example.com", "wrong", CancellationToken.None));
            Assert.Equal("HTTP Status code: BadRequest", error.Message);
            Assert.Null(failed.GetIdToken());
            Assert.Null(failed.GetRefreshToken());
        }

        [Fact]
        public async Task RefreshTokenStoresNewTokensOnlyOnSuccess()
        {
            // The service accepts only refresh tokens it issued itself, so a real sign-in supplies
            // one, and the three-argument constructor seeds PnFirebase with it.
            var signIn = await new PnFirebase(Key, client).LoginWithPassword("verified@example.com", "pass1", CancellationToken.None);
            var firebase = new PnFirebase(Key, signIn.refreshToken, client);
            var response = await firebase.RefreshToken(CancellationToken.None);
            Assert.Equal(response.id_token, firebase.GetIdToken());
            Assert.Equal(response.refresh_token, firebase.GetRefreshToken());
            // Each refresh makes the service issue a new GUID refresh token, so it must differ
            // from the sign-in one.
            Assert.NotEqual(signIn.refreshToken, firebase.GetRefreshToken());

            // An unknown token gets 400 with INVALID_REFRESH_TOKEN; the asserts after it show the
            // pair from the previous refresh survives the failure.
            await Assert.ThrowsAsync<Exception>(() => firebase.RefreshToken("unknown", CancellationToken.None));
            Assert.Equal(response.id_token, firebase.GetIdToken());
            Assert.Equal(response.refresh_token, firebase.GetRefreshToken());
        }

        [Fact]
        public async Task RefreshTokenThroughCallbackStoresReturnedTokens()
        {
            var firebase = new PnFirebase(Key, client);
            // No request reaches the service here, because the callback replaces the HTTP call;
            // its reply strings are stored as they come, even though new-id is no JWT.
            await firebase.RefreshToken("old-refresh", CancellationToken.None, (url, body) =>
            {
                Assert.Equal("https://securetoken.googleapis.com/v1/token?key=" + Key, url);
                var json = JObject.Parse(body);
                Assert.Equal("refresh_token", (string)json["grant_type"]);
                Assert.Equal("old-refresh", (string)json["refresh_token"]);
                return Task.FromResult("{\"id_token\":\"new-id\",\"refresh_token\":\"new-refresh\"}");
            });
            Assert.Equal("new-id", firebase.GetIdToken());
            Assert.Equal("new-refresh", firebase.GetRefreshToken());
        }

        [Fact]
        public async Task ClaimChecksFollowStoredIdToken()
        {
            var verified = new PnFirebase(Key, client);
            await verified.LoginWithPassword("verified@example.com", "pass1", CancellationToken.None);
            Assert.True(verified.CheckEmailVerification());
            Assert.True(verified.CheckPnUuidExist());

            // This account was added with a null pn_uuid, which the service leaves out of the
            // payload, and with email_verified false, so both checks fail.
            var unverified = new PnFirebase(Key, client);
            await unverified.LoginWithPassword("unverified@example.com", "pass2", CancellationToken.None);
            Assert.False(unverified.CheckEmailVerification());
            Assert.False(unverified.CheckPnUuidExist());
        }
    }
}
