/*
 * Checks SimpleJWTDecoder and SimpleJWTChecker on tokens built by hand. The local Base64Url helper
 * strips padding and maps + and / to - and _, so the decoder must restore both before decoding.
 * validToken is tried both on a JWTPayload and on payload JSON, with and without an offset in
 * seconds.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PnFirebaseAuthLib.models;
using PnFirebaseAuthLib.Tools;
using Xunit;

namespace PnFirebaseAuthLib.Tests
{
    public class TokenTests
    {
        private static string Base64Url(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        [Fact]
        public void DecoderPadsAndMapsBase64UrlSegments()
        {
            // The header needs one "=", the payload two, and "?>" encodes with a "_".
            string header = "{\"alg\":\"none\",\"typ\":\"JWT\"}";
            string payload = "{\"pn_email\":\"??>@c.d\",\"pn_uuid\":\"u1\",\"email_verified\":true,\"exp\":5}";
            string jwt = Base64Url(header) + "." + Base64Url(payload) + ".";
            Assert.Contains("_", jwt);

            Assert.Equal(header, SimpleJWTDecoder.getRawHeader(jwt));
            Assert.Equal(payload, SimpleJWTDecoder.getRawPayload(jwt));
            var claims = SimpleJWTDecoder.getPayload(jwt);
            Assert.Equal("??>@c.d", claims.pn_email);
            Assert.Equal("u1", claims.pn_uuid);
            Assert.True(claims.email_verified);
            Assert.Equal(5, claims.exp);
            // A string with no dot has no payload segment, and the test expects
            // IndexOutOfRangeException rather than null.
            Assert.Throws<IndexOutOfRangeException>(() => SimpleJWTDecoder.getPayload(Base64Url(header)));
        }

        [Fact]
        public void ValidTokenIsTrueOnlyBeforeExpLessOffset()
        {
            // Without an offset, a token counts while exp is still ahead: 30 s ahead passes and 1
            // s past fails. With offset 60, exp must lie more than 60 s ahead, so +30 fails and
            // +90 passes.
            Assert.True(SimpleJWTChecker.validToken(new JWTPayload { exp = Now() + 30 }));
            Assert.False(SimpleJWTChecker.validToken(new JWTPayload { exp = Now() - 1 }));
            Assert.False(SimpleJWTChecker.validToken(new JWTPayload { exp = Now() + 30 }, 60));
            Assert.True(SimpleJWTChecker.validToken(new JWTPayload { exp = Now() + 90 }, 60));
        }

        [Fact]
        public void ValidTokenParsesPayloadJson()
        {
            Assert.True(SimpleJWTChecker.validToken(JsonConvert.SerializeObject(new JWTPayload { exp = Now() + 30 })));
            Assert.False(SimpleJWTChecker.validToken(JsonConvert.SerializeObject(new JWTPayload { exp = Now() - 1 })));
            Assert.False(SimpleJWTChecker.validToken("{\"exp\":" + (Now() + 30) + "}", 60));
            // The text null yields no payload, which counts as invalid instead of throwing, with
            // or without an offset.
            Assert.False(SimpleJWTChecker.validToken("null"));
            Assert.False(SimpleJWTChecker.validToken("null", 60));
        }
    }
}
