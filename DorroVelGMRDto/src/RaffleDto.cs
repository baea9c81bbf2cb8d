using System;
using System.Collections.Generic;

namespace DorroVel.GMR.Dto
{
    /// <summary>
    /// One raffle; EndDate is UTC and Draws is filled once the raffle has been drawn.
    /// </summary>
    public class RaffleDto
    {
        public float Gain { get; set; }
        public int TicketCount { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsActive { get; set; }
        public List<DrawDto> Draws { get; set; }
    }
}
