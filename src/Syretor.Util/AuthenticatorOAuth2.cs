using System.Text.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace Syretor.Util;

public class AuthenticatorOAuth2(string baseUrl, string routeUrl, string clientId, string clientSecret)
    : AuthenticatorBase("")
{
    private readonly string _baseUrl = baseUrl;
    private readonly string _clientId = clientId;
    private readonly string _clientSecret = clientSecret;
    private readonly string _routeUrl = routeUrl;

    protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
    {
        Token = string.IsNullOrEmpty(Token) ? await GetToken() : Token;
        return new HeaderParameter(KnownHeaders.Authorization, Token!);
    }

    private async Task<string> GetToken()
    {
        var client = new RestClient(_baseUrl);
        var request = new RestRequest(_routeUrl, Method.Post);
        request.AddHeader("Accept", "application/json");
        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
        request.AddParameter("client_id", _clientId);
        request.AddParameter("client_secret", _clientSecret);
        request.AddParameter("grant_type", "client_credentials");

        var response = await client.ExecuteAsync(request);
        var content = response.Content;
        var responseDictionary = JsonSerializer.Deserialize<Dictionary<string, object>>(content!);
        var token = responseDictionary!["access_token"].ToString();
        var tokenType = responseDictionary["token_type"].ToString();
        return tokenType + " " + token;
    }
}
