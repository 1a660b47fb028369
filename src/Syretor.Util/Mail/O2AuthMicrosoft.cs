/*
 * Obtains an app-only OAuth2 access token from the Microsoft identity platform and uses it to
 * connect and log a caller-supplied ImapClient into the Microsoft 365 IMAP server for one mailbox.
 * The public entry point first requests the token, then stops with false if that request failed,
 * otherwise opens the IMAP session.
 */
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Security;
using System.Net;
using System.Text.Json;

namespace Syretor.Util
{
    public class O2AuthMicrosoft
    {
        public static async Task<bool> IsAutenticateO2AuthMicrosoft(ImapClient imapClient,string account, string tenant, string clientId, string clientSecret)
        {
            var accessToken = await AuthenticateAsync(
                    tenant, // Tenant
                    clientId, // Client ID
                    clientSecret); // Client secret

            if (!accessToken.isAutenticated)
                return false;

            // The caller's ImapClient is left connected and authenticated; connection or login
            // errors surface as exceptions rather than a false result.
            await IMAPConnectAsync(imapClient, accessToken, account);
            return true;
        }

        /// <summary>
        /// Property names mirror the token response JSON exactly, since the default serializer
        /// matches names case-sensitively; isAutenticated is set locally, not read from the
        /// response.
        /// </summary>
        private class AccessTokenModel
        {
            public string access_token { get; set; } = string.Empty;
            public string token_type { get; set; } = string.Empty;
            public int expires_in { get; set; }
            public bool isAutenticated { get; set; }
        }

        static async Task<AccessTokenModel> AuthenticateAsync(string tenant, string clientId, string clientSecret)
        {
            string url = $"https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token";
            // Client-credentials grant with the .default scope requests the application's
            // preconfigured Exchange Online permissions, with no user sign-in.
            var parameters = new Dictionary<string, string>
            {
                {"grant_type", "client_credentials"},
                {"scope", "https://outlook.office365.com/.default"},
                {"client_id", clientId},
                {"client_secret", clientSecret}
            };

            using var clientHttp = new HttpClient();
            var responseApi = await clientHttp.PostAsync(url, new FormUrlEncodedContent(parameters));
            if (responseApi.StatusCode == HttpStatusCode.OK)
            {
                var accessToken = await JsonSerializer.DeserializeAsync<AccessTokenModel>(await responseApi.Content.ReadAsStreamAsync()) ?? new AccessTokenModel();
                accessToken.isAutenticated = true;
                return accessToken;
            };
            // Any status other than 200 yields false without reading the response body.
            return new AccessTokenModel() { isAutenticated = false };
        }

        static async Task IMAPConnectAsync(ImapClient client, AccessTokenModel accessToken, string account)
        {
            // XOAUTH2 pairs the mailbox address with the bearer token.
            var oauth2 = new SaslMechanismOAuth2(account, accessToken.access_token);

            // Conecta no servidor IMAP da Microsoft 365        
            await client.ConnectAsync("outlook.office365.com", 993, SecureSocketOptions.Auto); //IMAP     
            // Autenticação OAuth2     
            await client.AuthenticateAsync(oauth2);
        }

    }
}
