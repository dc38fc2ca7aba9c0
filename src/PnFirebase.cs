/*
 * Signs a user in by email and password against the identity toolkit endpoint and renews tokens
 * against the secure token endpoint. The latest id token and refresh token live in instance
 * fields, and each successful login or refresh overwrites both. The claim checks decode whatever
 * id token is stored when they are called, so a login or refresh must come first. A refresh can
 * use the stored refresh token or one passed in, or it can hand the HTTP exchange to a
 * caller-supplied callback.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using PnFirebaseAuthLib.models;
using PnFirebaseAuthLib.Tools;
using System.Collections.Generic;

namespace PnFirebaseAuthLib
{
    public class PnFirebase
    {
        /// <summary>
        /// Appended as the key query parameter to every request URL.
        /// </summary>
        private string apiKey;
        /// <summary>
        /// Null until a login or refresh response supplies it.
        /// </summary>
        private string idToken;
        private string refreshToken;
        /// <summary>
        /// Every request goes through this client, and the class never disposes it, so a client
        /// passed in stays owned by the caller.
        /// </summary>
        private HttpClient client;

        public PnFirebase(string apiKey)
        {
            this.apiKey = apiKey;
            client = new HttpClient();
        }

        public PnFirebase(string apiKey, string refreshToken)
        {
            this.apiKey = apiKey;
            this.refreshToken = refreshToken;
            client = new HttpClient();
        }

        public PnFirebase(string apiKey, HttpClient client)
        {
            this.apiKey = apiKey;
            this.client = client;
        }

        public PnFirebase(string apiKey, string refreshToken, HttpClient client)
        {
            this.apiKey = apiKey;
            this.refreshToken = refreshToken;
            this.client = client;
        }

        /// <summary>
        /// Posts email, password and returnSecureToken as one JSON object. The body is read before
        /// the status is checked, and any status other than 200 throws an Exception holding only
        /// the status code, which leaves the stored tokens unchanged.
        /// </summary>
        public async Task<SignInWithPasswordResponce> LoginWithPassword(string email, string password, CancellationToken token)
        {
            string url = "https://identitytoolkit.googleapis.com/v1/accounts:signInWithPassword?key=" + apiKey;
            var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>() {
                { "email",email},
                { "password",password},
                { "returnSecureToken",  "true"}
            }), Encoding.UTF8, "application/json");
            var result = await client.PostAsync(url, content, token);
            string resultContent = result.Content.ReadAsStringAsync().Result;
            var statusCode = result.StatusCode;
            if (statusCode != HttpStatusCode.OK)
            {
                throw new Exception(string.Format("HTTP Status code: {0}", statusCode));
            }
            var response = JsonConvert.DeserializeObject<SignInWithPasswordResponce>(resultContent);
            // Storing both tokens makes RefreshToken() and the claim checks work on this session.
            idToken = response.idToken;
            refreshToken = response.refreshToken;
            return response;
        }

        public async Task<RefreshTokenResponce> RefreshToken(CancellationToken token)
        {
            // The stored refresh token is null if neither a login nor a constructor supplied one.
            return await RefreshToken(refreshToken, token);
        }

        public async Task<RefreshTokenResponce> RefreshToken(string refreshToken, CancellationToken token)
        {
            string url = "https://securetoken.googleapis.com/v1/token?key=" + apiKey;
            var content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>() {
                { "grant_type","refresh_token"},
                { "refresh_token",refreshToken}
            }), Encoding.UTF8, "application/json");
            var result = await client.PostAsync(url, content, token);
            string resultContent = result.Content.ReadAsStringAsync().Result;
            var statusCode = result.StatusCode;
            if (statusCode != HttpStatusCode.OK)
            {
                throw new Exception(string.Format("HTTP Status code: {0}", statusCode));
            }
            var response = JsonConvert.DeserializeObject<RefreshTokenResponce>(resultContent);
            idToken = response.id_token;
            // The returned refresh token replaces the stored one, so the next parameterless
            // refresh sends the newest value.
            this.refreshToken = response.refresh_token;
            return response;
        }

        /// <summary>
        /// The callback gets the endpoint URL and the JSON body and must return the raw response
        /// text. No status check happens here, so error handling is left to the callback.
        /// </summary>
        public async Task<RefreshTokenResponce> RefreshToken(string refreshToken, CancellationToken token, Func<string, string, Task<string>> callback)
        {
            string url = "https://securetoken.googleapis.com/v1/token?key=" + apiKey;
            string payload = JsonConvert.SerializeObject(new Dictionary<string, string>() {
                { "grant_type","refresh_token"},
                { "refresh_token",refreshToken}
            });

            var response = JsonConvert.DeserializeObject<RefreshTokenResponce>(await callback(url, payload));
            idToken = response.id_token;
            this.refreshToken = response.refresh_token;
            return response;
        }

        public string GetIdToken()
        {
            return idToken;
        }

        public string GetRefreshToken()
        {
            return refreshToken;
        }

        /// <summary>
        /// Reads the email_verified claim from the stored id token's payload. With no stored token,
        /// decoding throws.
        /// </summary>
        public bool CheckEmailVerification()
        {
            return SimpleJWTDecoder.getPayload(idToken).email_verified;
        }

        /// <summary>
        /// True only when the stored id token carries a pn_uuid claim that is neither null nor
        /// empty.
        /// </summary>
        public bool CheckPnUuidExist()
        {
            return !String.IsNullOrEmpty(SimpleJWTDecoder.getPayload(idToken).pn_uuid);
        }
    }
}
