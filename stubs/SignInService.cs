// Stand-in for the hosted sign-in service, which can't be reached here: password sign-in and
// token refresh for accounts kept in memory, with unsigned id tokens. The caller wraps it in the
// HttpClient that it hands to PnFirebase.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class SignInService : HttpMessageHandler
    {
        private class Account
        {
            public string Email, Password, PnUuid;
            public bool EmailVerified;
            public long AuthTime;
        }

        private readonly string apiKey;
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> refreshTokens = new Dictionary<string, Account>();

        public SignInService(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public void AddAccount(string email, string password, bool emailVerified, string pnUuid)
        {
            accounts[email] = new Account { Email = email, Password = password, EmailVerified = emailVerified, PnUuid = pnUuid };
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (HttpUtility.ParseQueryString(request.RequestUri.Query)["key"] != apiKey)
            {
                return Fail(HttpStatusCode.BadRequest, "API_KEY_INVALID");
            }
            // Only the path is matched and the host is ignored, so sign-in and refresh both reach
            // this handler whatever host is used, while the hosted service answers them on two
            // different hosts.
            string path = request.RequestUri.AbsolutePath;
            bool signIn = path.EndsWith("accounts:signInWithPassword");
            if (request.Method != HttpMethod.Post || !(signIn || path == "/v1/token"))
            {
                return Fail(HttpStatusCode.NotFound, "NOT_FOUND");
            }
            var body = JObject.Parse(await request.Content.ReadAsStringAsync());
            Account account;
            if (signIn)
            {
                if (!accounts.TryGetValue((string)body["email"] ?? "", out account))
                {
                    return Fail(HttpStatusCode.BadRequest, "EMAIL_NOT_FOUND");
                }
                if ((string)body["password"] != account.Password)
                {
                    return Fail(HttpStatusCode.BadRequest, "INVALID_PASSWORD");
                }
                account.AuthTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return Reply(HttpStatusCode.OK, new JObject { ["idToken"] = IdToken(account), ["registered"] = true, ["refreshToken"] = NewRefreshToken(account) });
            }
            if ((string)body["grant_type"] != "refresh_token" || !refreshTokens.TryGetValue((string)body["refresh_token"] ?? "", out account))
            {
                return Fail(HttpStatusCode.BadRequest, "INVALID_REFRESH_TOKEN");
            }
            return Reply(HttpStatusCode.OK, new JObject { ["id_token"] = IdToken(account), ["refresh_token"] = NewRefreshToken(account) });
        }

        private string NewRefreshToken(Account account)
        {
            string token = Guid.NewGuid().ToString("N");
            refreshTokens[token] = account;
            return token;
        }

        private static string IdToken(Account account)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Unlike tokens of the hosted service, this payload has no iss, aud or sub claim and
            // keeps sign_in_provider at the top level rather than under a firebase object.
            var payload = new JObject { ["pn_email"] = account.Email };
            if (account.PnUuid != null)
            {
                payload["pn_uuid"] = account.PnUuid;
            }
            payload["email_verified"] = account.EmailVerified;
            payload["sign_in_provider"] = "password";
            payload["auth_time"] = account.AuthTime;
            payload["iat"] = now;
            payload["exp"] = now + 3600;
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(payload.ToString(Formatting.None)) + ".";
        }

        private static string Base64Url(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static HttpResponseMessage Fail(HttpStatusCode status, string message)
        {
            return Reply(status, new JObject { ["error"] = new JObject { ["code"] = (int)status, ["message"] = message } });
        }

        private static HttpResponseMessage Reply(HttpStatusCode status, JObject json)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(json.ToString(Formatting.None), Encoding.UTF8, "application/json") };
        }
    }
}
