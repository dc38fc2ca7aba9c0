/*
 * Receives the token endpoint reply; its snake_case fields map by name.
 */
namespace PnFirebaseAuthLib.models
{
    public class RefreshTokenResponce
    {
        public string refresh_token { get; set; }
        public string id_token { get; set; }
    }
}
