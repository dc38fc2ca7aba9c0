/*
 * Decides whether a JWT payload is unexpired by comparing the current Unix time in seconds with
 * its exp claim. It can also treat the token as expired a given number of seconds early. The
 * string overloads parse their argument as JSON payload text and return false when that parses to
 * null.
 */
using System;
using Newtonsoft.Json;
using PnFirebaseAuthLib.models;

namespace PnFirebaseAuthLib.Tools
{
    public static class SimpleJWTChecker
    {
        public static bool validToken(JWTPayload token)
        {
            // The comparison is strict, so an exp equal to the current second already counts as
            // expired.
            if ((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds < token.exp)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With exp 1000 and offset 60, the token counts as valid only while the current time is
        /// below 940.
        /// </summary>
        public static bool validToken(JWTPayload token, int offset)
        {
            if ((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds < (token.exp - offset))
            {
                return true;
            }
            return false;
        }

        public static bool validToken(string token)
        {
            var result = JsonConvert.DeserializeObject<JWTPayload>(token);
            if (result != null)
            {
                return validToken(result);
            }
            else
            {
                return false;
            }
        }

        public static bool validToken(string token ,int offset)
        {
            var result = JsonConvert.DeserializeObject<JWTPayload>(token);
            if (result != null)
            {
                return validToken(result, offset);
            }
            else
            {
                return false;
            }
        }
    }
}
