/*
 * Turns the header or payload segment of a dotted JWT from base64url into text. It maps '-' and
 * '_' to '+' and '/', pads with '=', and base64-decodes the result as UTF-8. getPayload also
 * deserializes the payload into JWTPayload, and no signature is checked.
 */
using System;
using System.Text;
using PnFirebaseAuthLib.models;
using Newtonsoft.Json;

namespace PnFirebaseAuthLib.Tools
{
    public static class SimpleJWTDecoder
    {
        public static string getRawHeader(string jwtData)
        {
            var decoder = Encoding.GetEncoding("UTF-8");
            // Segment 0 is the header and segment 1 the payload.
            string[] encData = jwtData.Replace('-', '+').Replace('_', '/').Split('.');
            for (int i = 0; i < encData[0].Length % 4; i++) encData[0] += "=";
            return decoder.GetString(Convert.FromBase64String(encData[0]));
        }

        public static string getRawPayload(string jwtData)
        {
            var decoder = Encoding.GetEncoding("UTF-8");
            string[] encData = jwtData.Replace('-', '+').Replace('_', '/').Split('.');
            // For a payload segment of length 10, 10 % 4 is 2, so two '=' are appended to reach 12
            // characters.
            for (int i = 0; i < encData[1].Length % 4; i++) encData[1] += "=";
            return decoder.GetString(Convert.FromBase64String(encData[1]));
        }

        public static JWTPayload getPayload(string jwtData)
        {
            var decoder = Encoding.GetEncoding("UTF-8");
            string[] encData = jwtData.Replace('-', '+').Replace('_', '/').Split('.');
            for (int i = 0; i < encData[1].Length % 4; i++) encData[1] += "=";
            return JsonConvert.DeserializeObject<JWTPayload>(decoder.GetString(Convert.FromBase64String(encData[1])));
        }

    }
}
