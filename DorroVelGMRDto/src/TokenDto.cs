/*
 * Pairs a token string with an expiry that, unlike AuthentificationDto's, cannot be null.
 */
using System;

namespace DorroVel.GMR.Dto
{
    public class TokenDto
    {
        public string Token { get; set; }
        public DateTime TokenExpiration { get; set; }
    }
}
