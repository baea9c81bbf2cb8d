/*
 * Groups a creation date with two integer ticket counts and a single-precision raffle gain.
 */
using System;

namespace DorroVel.GMR.Dto
{
    public class ClaimDto
    {
        public DateTime CreationDate { get; set; }
        public int TicketCount { get; set; }
        public float RaffleGain { get; set; }
        public int RaffleTicketCount { get; set; }
    }
}
