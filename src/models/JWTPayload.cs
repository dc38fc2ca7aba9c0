/*
 * Holds id-token claims under their JSON names. exp, iat and auth_time are Unix seconds.
 */
namespace PnFirebaseAuthLib.models
{
    public class JWTPayload
    {
        public string pn_email { get; set; }
        public string pn_uuid { get; set; }
        public int auth_time { get; set; }
        public int iat { get; set; }
        public int exp { get; set; }
        public bool email_verified { get; set; }
        public string sign_in_provider { get; set; }
    }
}
