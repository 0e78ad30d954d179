namespace Cyriro.Mobile.Models.Authentication
{
    // The name is sent as the token request's "provider".
    public enum OAuthProvider
    {
        GoogleOAuthProvider,
        MicrosoftOAuthProvider,
        Auth0OAuthProvider
    }
}
