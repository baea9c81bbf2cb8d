/*
 * Carries alias, password and referral strings as settable properties, unchecked.
 */
namespace DorroVel.GMR.Dto
{
    public class RegistrationDto
    {
        public string Alias { get; set; }
        public string Password { get; set; }
        public string Referral { get; set; }
    }
}
