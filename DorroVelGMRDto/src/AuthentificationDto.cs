/*
 * Holds an alias and password together with a token and a nullable token expiry, with no logic.
 */
using System;

namespace DorroVel.GMR.Dto
{
    public class AuthentificationDto
    {
        public string Alias { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public DateTime? TokenExpiration { get; set; }
    }
}
