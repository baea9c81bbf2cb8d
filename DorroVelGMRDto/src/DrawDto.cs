/*
 * Links an integer ticket number to a user's Guid, alias and paypal string.
 */
using System;

namespace DorroVel.GMR.Dto
{
    public class DrawDto
    {
        public int TicketNumber { get; set; }
        public Guid UserId { get; set; }
        public string UserAlias { get; set; }
        public string UserPaypal { get; set; }
    }
}
