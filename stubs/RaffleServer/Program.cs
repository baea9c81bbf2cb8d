// Replacement of the raffle API server: the routes that the app's ApiManager calls, with users,
// tokens, raffles and their draws kept in memory. Settings come from the command line or
// appsettings.json: Urls, RaffleMinutes, GainPerTicket, Maintenance, MinClientVersion,
// LandingMessage and TipsFile (a JSON file of tips per language, dated by its last write).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using DorroVel.GMR.Dto;
using DorroVel.GMR.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

// An in-memory web server that answers the app's API routes. Users, tokens and raffles live only
// in this process. Every request goes through Handle, which takes a lock, checks the bearer token
// where one is needed and rolls the raffle over before running the route's call.
RaffleServer.RaffleApi.Create(args).Run();

namespace RaffleServer
{
    public class RaffleApi
    {
        class User
        {
            public Guid Id = Guid.NewGuid();
            public string Alias, Password, Paypal, Referral;
            public DateTime? LastClaim;
            public Raffle LastClaimRaffle;
        }

        class Raffle
        {
            public DateTime StartDate = DateTime.UtcNow;
            public float Gain;
            public List<User> Tickets = new List<User>();
            public List<DrawDto> Draws = new List<DrawDto>();

            public RaffleDto ToDto(DateTime endDate) => new RaffleDto
            {
                Gain = Gain, TicketCount = Tickets.Count, EndDate = endDate, IsActive = DateTime.UtcNow < endDate, Draws = Draws
            };
        }

        readonly IConfiguration settings;
        readonly List<User> users = new List<User>();
        readonly Dictionary<string, (User User, DateTime Expiration)> tokens = new Dictionary<string, (User, DateTime)>();
        Raffle current, last;

        RaffleApi(IConfiguration settings) => this.settings = settings;

        string TipsFile => Path.Combine(AppContext.BaseDirectory, settings["TipsFile"]);

        /// <summary>A raffle lasts RaffleMinutes as the setting is now, so a new length applies to the
        /// current raffle too.</summary>
        DateTime EndDate(Raffle raffle) => raffle.StartDate.AddMinutes(settings.GetValue<double>("RaffleMinutes"));

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
            var api = new RaffleApi(app.Configuration);
            app.MapGet("/api/ServerState/Current", () => api.Handle(null, _ => api.ServerState()));
            app.MapGet("/api/ServerState/Tips", (string langKey) => api.Handle(null, _ => api.Tips(langKey)));
            app.MapPost("/api/Authentification/Authenticate", (AuthentificationDto dto) => api.Handle(null, _ => api.Authenticate(dto)));
            app.MapPost("/api/User/Register", (RegistrationDto dto) => api.Handle(null, _ => api.Register(dto)));
            app.MapGet("/api/User/Infos", (HttpContext http) => api.Handle(http, api.Infos));
            app.MapPost("/api/User/Sponsor", (HttpContext http, UserInfoDto dto) => api.Handle(http, user => user.Referral = api.Find(dto.Referral).Alias));
            app.MapPost("/api/User/Paypal", (HttpContext http, UserInfoDto dto) => api.Handle(http, user => user.Paypal = dto.Paypal));
            app.MapGet("/api/Raffle/Current", (HttpContext http) => api.Handle(http, _ => api.current.ToDto(api.EndDate(api.current))));
            app.MapGet("/api/Raffle/Last", (HttpContext http) => api.Handle(http, _ => (api.last ?? throw new CodifiedException(ErrorCode.NoCurrentRaffle)).ToDto(api.EndDate(api.last))));
            app.MapGet("/api/Ticket/Claim", (HttpContext http) => api.Handle(http, api.Claim));
            return app;
        }

        /// <summary>Runs one call under the lock once the raffle is up to date: 401 without a valid
        /// token where one is needed (http given), 400 with the error code's number on a refusal.</summary>
        IResult Handle(HttpContext http, Func<User, object> call)
        {
            lock (this)
            {
                try
                {
                    User user = null;
                    if (http != null)
                    {
                        var header = http.Request.Headers.Authorization.ToString();
                        if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out var token) || token.Expiration < DateTime.UtcNow)
                            return Results.StatusCode(StatusCodes.Status401Unauthorized);
                        user = token.User;
                    }
                    UpdateRaffle();
                    return Results.Json(call(user));
                }
                catch (CodifiedException e)
                {
                    return Results.Text(((byte)e.Code).ToString(), statusCode: StatusCodes.Status400BadRequest);
                }
            }
        }

        /// <summary>A raffle past its end gets a random winning ticket among its tickets, and the
        /// next raffle opens.</summary>
        void UpdateRaffle()
        {
            if (current != null && DateTime.UtcNow < EndDate(current)) return;
            if (current?.Tickets.Count > 0)
            {
                var number = RandomNumberGenerator.GetInt32(current.Tickets.Count);
                var winner = current.Tickets[number];
                current.Draws.Add(new DrawDto { TicketNumber = number + 1, UserId = winner.Id, UserAlias = winner.Alias, UserPaypal = winner.Paypal });
                last = current;
            }
            current = new Raffle();
        }

        ServerStateDto ServerState() => new ServerStateDto
        {
            Version = 1,
            MinClientVersion = settings.GetValue<float?>("MinClientVersion"),
            LandingMessage = settings["LandingMessage"],
            IsInMaintenance = settings.GetValue<bool>("Maintenance"),
            TipListUpdate = File.GetLastWriteTimeUtc(TipsFile),
        };

        List<TipDto> Tips(string langKey)
        {
            var tips = JsonSerializer.Deserialize<Dictionary<string, List<TipDto>>>(File.ReadAllText(TipsFile));
            return tips.TryGetValue(langKey ?? "", out var list) ? list : new List<TipDto>();
        }

        User Named(string alias) => users.FirstOrDefault(u => string.Equals(u.Alias, alias, StringComparison.OrdinalIgnoreCase));

        User Find(string alias) => Named(alias) ?? throw new CodifiedException(ErrorCode.UserNotFound);

        object Register(RegistrationDto dto)
        {
            if (string.IsNullOrWhiteSpace(dto.Alias) || string.IsNullOrWhiteSpace(dto.Password))
                throw new CodifiedException(ErrorCode.InvalidRegistrationData);
            if (Named(dto.Alias) != null)
                throw new CodifiedException(ErrorCode.AliasAlreadyExists);
            var referral = string.IsNullOrWhiteSpace(dto.Referral) ? null : Find(dto.Referral).Alias;
            users.Add(new User { Alias = dto.Alias, Password = dto.Password, Referral = referral });
            return null;
        }

        TokenDto Authenticate(AuthentificationDto dto)
        {
            var user = Find(dto.Alias);
            if (user.Password != dto.Password) throw new CodifiedException(ErrorCode.UserNotFound);
            var token = new TokenDto { Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), TokenExpiration = DateTime.UtcNow.AddMinutes(60) };
            tokens[token.Token] = (user, token.TokenExpiration);
            return token;
        }

        UserInfoDto Infos(User user) => new UserInfoDto
        {
            Alias = user.Alias,
            Paypal = user.Paypal,
            Referral = user.Referral,
            ReferralCount = users.Count(u => u.Referral == user.Alias),
            TicketCount = current.Tickets.Count(t => t == user),
            LastClaim = user.LastClaim,
            IsCurrentRaffle = user.LastClaimRaffle == null || user.LastClaimRaffle == current,
        };

        /// <summary>One ticket a claim, 15 minutes apart, while the raffle is active; each ticket
        /// adds GainPerTicket to the gain.</summary>
        ClaimDto Claim(User user)
        {
            var now = DateTime.UtcNow;
            if (now >= EndDate(current)) throw new CodifiedException(ErrorCode.NoActiveRaffle);
            if (now - user.LastClaim < TimeSpan.FromMinutes(15)) throw new CodifiedException(ErrorCode.TicketAlreadyClaimed);
            current.Tickets.Add(user);
            current.Gain += settings.GetValue<float>("GainPerTicket");
            user.LastClaim = now;
            user.LastClaimRaffle = current;
            return new ClaimDto { CreationDate = now, TicketCount = 1, RaffleGain = current.Gain, RaffleTicketCount = current.Tickets.Count };
        }
    }
}
