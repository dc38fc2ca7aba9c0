/*
 * Receives the password sign-in reply; PnFirebase stores its idToken and refreshToken.
 */
namespace PnFirebaseAuthLib.models
{
    public class SignInWithPasswordResponce
    {
        public string idToken { get; set; }
        public bool registered { get; set; }
        public string refreshToken { get; set; }
    }
}
