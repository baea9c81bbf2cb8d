/*
 * A single shared client for a JSON-over-HTTP API. Each public call builds a URL from ApiUrl plus
 * a path and passes it to one of four private helpers: GET with or without a query string, and
 * POST that returns either a deserialized DTO or a bool. Login is the only place that stores the
 * bearer token, and later calls read it from _token, so user, raffle, ticket and tip calls only
 * send credentials after a successful Login. Failures surface as CodifiedException: a 401 maps to
 * UserNotLogued, a numeric body maps to that code, and anything else maps to UnknowError.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DorroVel.GMR.Dto;
using DorroVel.GMR.Shared;

namespace DorroVel.GMR.Api
{
    internal class ApiManager
    {
        #region Singleton

        /// <summary>
        /// Read once, when the type is initialized. Endpoint paths are appended by plain
        /// concatenation, so the base must end with a slash: "Raffle/Current" is appended directly
        /// after it.
        /// </summary>
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("GMR_API_URL") ?? "https://raffle-api.example/api/";

        /// <summary>
        /// Bearer token, written only by Login. If Login throws, the previous value is kept; if the
        /// response holds no token, it is set to null.
        /// </summary>
        private string _token;
        private static ApiManager _instance;

        public static ApiManager Instance
        {
            // Created on first access and reused afterwards, so every caller shares one _token.
            get { return _instance ?? (_instance = new ApiManager()); }
        }

        private ApiManager()
        {
        }

        #endregion

        #region API Calls

        public async Task<ServerStateDto> RetrieveServerState()
        {
            // No token is passed, so this call works before Login.
            return await RetrieveDataAsync<ServerStateDto>(ApiUrl + "ServerState/Current", null);
        }

        public async Task<bool> Login(string alias, string password)
        {
            var auth = new AuthentificationDto()
            {
                Alias = alias,
                Password = password,
            };

            try
            {
                // Uses the DTO-returning POST without an Authorization header.
                TokenDto dto = await PostDataAsync<AuthentificationDto, TokenDto>(ApiUrl + "Authentification/Authenticate", auth, null);

                // The null-conditional covers a body that deserializes to null. In that case
                // _token becomes null and Login returns false.
                _token = dto?.Token;
            }
            catch
            {
                // Every failure, including a CodifiedException carrying a server code, becomes a
                // plain false, so the specific code is not available to the caller.
                return false;
            }

            // True only when a token was actually obtained.
            return _token != null;
        }

        public async Task<bool> Register(string alias, string password, string referral)
        {
            var auth = new RegistrationDto()
            {
                Alias = alias,
                Password = password,
                Referral = referral
            };

            // The bool POST returns true on a success status. It never returns false: every
            // failure throws CodifiedException, so callers must catch rather than test the result.
            return await PostDataAsync(ApiUrl + "User/Register", auth, null);
        }

        public async Task<UserInfoDto> RetrieveUserInformations()
        {
            // Requires a prior Login. With a missing or rejected token the server's 401 becomes
            // ErrorCode.UserNotLogued.
            return await RetrieveDataAsync<UserInfoDto>(ApiUrl + "User/Infos", _token);
        }


        public async Task<RaffleDto> RetrieveRaffleInformations()
        {
            return await RetrieveDataAsync<RaffleDto>(ApiUrl + "Raffle/Current", _token);
        }

        public async Task<bool> UpdateReferral(string referralAlias)
        {
            // Only Referral is filled in; the other DTO members stay at their defaults.
            var dto = new UserInfoDto()
            {
                Referral = referralAlias,
            };

            return await PostDataAsync(ApiUrl + "User/Sponsor", dto, _token);
        }

        public async Task<bool> UpdatePaypal(string paypal)
        {
            // Only Paypal is set, reusing the same DTO type as UpdateReferral but posting to a
            // different endpoint.
            var dto = new UserInfoDto()
            {
                Paypal = paypal,
            };

            return await PostDataAsync(ApiUrl + "User/Paypal", dto, _token);
        }

        public async Task<RaffleDto> RetrievePreviousRaffleInformations()
        {
            return await RetrieveDataAsync<RaffleDto>(ApiUrl + "Raffle/Last", _token);
        }

        public async Task<ClaimDto> ClaimTicket()
        {
            // The claim is made with an authenticated GET; the server's reply is deserialized as
            // ClaimDto.
            return await RetrieveDataAsync<ClaimDto>(ApiUrl + "Ticket/Claim", _token);
        }

        public async Task<List<TipDto>> RetrieveTips(string langKey)
        {
            // Uses the query overload. For langKey "en" the request goes to the Tips path with
            // query "langKey=en".
            return await RetrieveDataAsync<List<TipDto>>(ApiUrl + "ServerState/Tips", "langKey=" + langKey, _token);
        }

        #endregion


        #region Technical methods

        /// <summary>
        /// Returns a dto of the requested URL
        /// </summary>
        /// <typeparam name="T">The type of the dto</typeparam>
        /// <param name="url">The requested URL</param>
        /// <param name="token">The JWT</param>
        /// <returns>The requested data DTO</returns>
        private async Task<T> RetrieveDataAsync<T>(string url, string token)
        {
            // The try covers URI parsing, the network call and deserialization, so any
            // non-codified exception leaves as UnknowError.
            try
            {
                // A new client is created and disposed per request, so headers never carry over
                // between calls.
                using (var client = new HttpClient())
                {
                    if (token != null)
                    {
                        // Sent only when a token exists; anonymous calls pass null and get no
                        // Authorization header.
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    }

                    // A malformed URL throws here and ends up as UnknowError through the outer
                    // catch.
                    var uri = new Uri(url);
                    HttpResponseMessage response = await client.GetAsync(uri);
                    // The body is read before the status is checked because the error paths parse
                    // it for a numeric code.
                    string result = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        // A JSON body that does not fit T throws here and is converted to
                        // UnknowError below.
                        return JsonConvert.DeserializeObject<T>(result);
                    }

                    // Unauthorized is checked before the body, so a 401 always maps to
                    // ErrorCode.UserNotLogued whatever its content.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new CodifiedException(ErrorCode.UserNotLogued);
                    }

                    byte code;
                    // A body that is a bare number from 0 to 255 becomes that error code; any
                    // other body, such as text or "300", falls through to UnknowError.
                    if (byte.TryParse(result, out code))
                    {
                        throw new CodifiedException((ErrorCode)code);
                    }

                    throw new CodifiedException(ErrorCode.UnknowError);
                }
            }
            catch (CodifiedException)
            {
                // rethrow an codified exception
                throw;
            }
            catch (Exception ex)
            {
                // make it codified
                throw new CodifiedException(ErrorCode.UnknowError);
            }
        }

        
        /// <summary>
        /// Same flow as the two-argument overload, except the query string is applied through
        /// UriBuilder instead of being part of url.
        /// </summary>
        private async Task<T> RetrieveDataAsync<T>(string url, string query, string token)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    if (token != null)
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    }

                    // UriBuilder splits url into its parts, and Query replaces any query already
                    // present in url.
                    var uriBuilder = new UriBuilder(url)
                    {
                        Query = query
                    };

                    // The built Uri combines path and query, for example Tips?langKey=en.
                    HttpResponseMessage response = await client.GetAsync(uriBuilder.Uri);
                    string result = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<T>(result);
                    }

                    // As in the other helpers, a 401 is checked before the body and always becomes
                    // UserNotLogued.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new CodifiedException(ErrorCode.UserNotLogued);
                    }

                    byte code;
                    // A body from 0 to 255 becomes that ErrorCode; other bodies fall through to
                    // UnknowError.
                    if (byte.TryParse(result, out code))
                    {
                        throw new CodifiedException((ErrorCode)code);
                    }

                    throw new CodifiedException(ErrorCode.UnknowError);
                }
            }
            catch (CodifiedException)
            {
                // rethrow an codified exception
                throw;
            }
            catch (Exception ex)
            {
                // make it codified
                throw new CodifiedException(ErrorCode.UnknowError);
            }
        }

        /// <summary>
        /// POST that deserializes the success body into T2; Login uses it to receive a TokenDto.
        /// </summary>
        private async Task<T2> PostDataAsync<T1, T2>(string url, T1 dto, string token)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    if (token != null)
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    }

                    // The DTO is sent as a UTF-8 JSON body with content type application/json.
                    string json = JsonConvert.SerializeObject(dto);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var uri = new Uri(url);
                    HttpResponseMessage response = await client.PostAsync(uri, content);
                    string result = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        // The returned object can be null when the body deserializes to null,
                        // which Login handles with its null-conditional.
                        return JsonConvert.DeserializeObject<T2>(result);
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new CodifiedException(ErrorCode.UserNotLogued);
                    }

                    byte code;
                    if (byte.TryParse(result, out code))
                    {
                        // The server's numeric body is cast directly to ErrorCode, as in the GET
                        // helpers.
                        throw new CodifiedException((ErrorCode)code);
                    }

                    throw new CodifiedException(ErrorCode.UnknowError);
                }
            }
            catch (CodifiedException)
            {
                // rethrow an codified exception
                throw;
            }
            catch (Exception ex)
            {
                // make it codified
                throw new CodifiedException(ErrorCode.UnknowError);
            }
        }

        /// <summary>
        /// Post a type and returns a boolean if the request was successful
        /// </summary>
        /// <typeparam name="T">The type of the dto</typeparam>
        /// <param name="url">The requested URL</param>
        /// <param name="dto">The dto data</param>
        /// <param name="token">The JWT</param>
        private async Task<bool> PostDataAsync<T>(string url, T dto, string token)
        {
            // Same error mapping as the other helpers; only the success path differs.
            try
            {
                using (var client = new HttpClient())
                {
                    if (token != null)
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    }

                    string json = JsonConvert.SerializeObject(dto);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var uri = new Uri(url);
                    HttpResponseMessage response = await client.PostAsync(uri, content);
                    string result = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        // The response body is ignored on success; only the status code decides
                        // the outcome.
                        return true;
                    }

                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // Register, UpdateReferral and UpdatePaypal surface an expired or missing
                        // login as this exception.
                        throw new CodifiedException(ErrorCode.UserNotLogued);
                    }

                    byte code;
                    if (byte.TryParse(result, out code))
                    {
                        // Validation failures reported by the server as a number reach callers as
                        // that ErrorCode.
                        throw new CodifiedException((ErrorCode)code);
                    }

                    throw new CodifiedException(ErrorCode.UnknowError);
                }
            }
            catch (CodifiedException)
            {
                // rethrow an codified exception
                throw;
            }
            catch (Exception ex)
            {
                // make it codified
                throw new CodifiedException(ErrorCode.UnknowError);
            }
        }
        #endregion
    }
}
