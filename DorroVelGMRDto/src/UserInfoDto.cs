/*
 * Gathers a user's alias, paypal and referral strings, ticket and referral counts, a
 * current-raffle flag and a nullable last claim time.
 */
using System;

namespace DorroVel.GMR.Dto
{
    public class UserInfoDto
    {
        public string Alias { get; set; }
        public string Paypal { get; set; }
        public int TicketCount { get; set; }
        public int ReferralCount { get; set; }
        public bool IsCurrentRaffle { get; set; }
        public DateTime? LastClaim { get; set; }
        public string Referral { get; set; }
    }
}
