/*
 * Supplies RestSharp requests with an OAuth2 client-credentials Authorization header and caches
 * the token in the inherited Token property. RestSharp calls GetAuthenticationParameter for each
 * request. That method reuses the cached value until it is empty or past _expiraEm. GetToken
 * returns the new header value and also resets the expiry.
 */
using System.Globalization;
using System.Text.Json;
using RestSharp;
using RestSharp.Authenticators;
using Syretor.Util.Kit;

namespace Syretor.Util;

public class AuthenticatorOAuth2(string baseUrl, string routeUrl, string clientId, string clientSecret)
    : AuthenticatorBase("")
{
    private readonly string _baseUrl = baseUrl;
    private readonly string _clientId = clientId;
    private readonly string _clientSecret = clientSecret;
    private readonly string _routeUrl = routeUrl;
    /// <summary>
    /// Stays at MaxValue when a token response has no expires_in, so such a token is never
    /// refreshed because of age.
    /// </summary>
    private DateTime _expiraEm = DateTime.MaxValue;

    protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
    {
        Token = string.IsNullOrEmpty(Token) || SystemTime.Now >= _expiraEm ? await GetToken() : Token;
        return new HeaderParameter(KnownHeaders.Authorization, Token!);
    }

    private async Task<string> GetToken()
    {
        using var client = new RestClient(_baseUrl);
        var request = new RestRequest(_routeUrl, Method.Post);
        request.AddHeader("Accept", "application/json");
        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
        request.AddParameter("client_id", _clientId);
        request.AddParameter("client_secret", _clientSecret);
        request.AddParameter("grant_type", "client_credentials");

        var response = await client.ExecuteAsync(request);
        response.ThrowIfError();
        var content = response.Content;
        var responseDictionary = JsonSerializer.Deserialize<Dictionary<string, object>>(content!);
        var token = responseDictionary!["access_token"].ToString();
        var tokenType = responseDictionary["token_type"].ToString();
        // A value of 3600 sets the expiry one hour from now. Invariant culture makes a decimal
        // point parse the same in any locale.
        _expiraEm = responseDictionary.TryGetValue("expires_in", out var expiraEm)
            ? SystemTime.Now.AddSeconds(double.Parse(expiraEm.ToString()!, CultureInfo.InvariantCulture))
            : DateTime.MaxValue;
        // Builds the full header value from the token type and token, for example "Bearer abc123".
        return tokenType + " " + token;
    }
}
