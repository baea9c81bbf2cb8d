/*
 * Byte-backed error codes grouped by category, each group starting at an explicit value (0, 5, 10,
 * 20, 30, 40, 50); unnumbered members count up from the previous member.
 */
namespace DorroVel.GMR.Shared
{
    public enum ErrorCode : byte
    {
        // generic server errors
        UnknowError = 0,
        ServerAsleep,

        // Session management errors.
        NoServerState = 5,

        // User errors.
        UserNotLogued = 10,
        UserNotFound,
        AliasAlreadyExists,
        InvalidRegistrationData,
        LoginFailed,

        // Raffle errors.
        TicketAlreadyClaimed = 20,
        TicketAlreadyDrawn,
        NoActiveRaffle,
        NoCurrentRaffle,
        RaffleIsActive,
        /// <summary>
        /// NoTicketToDraw is 25, the last raffle code before TechnicalError at 30.
        /// </summary>
        NoTicketToDraw,

        // Technical errors.
        TechnicalError = 30,
        ConnectionError,
        TimeOut,

        // Ad errors.
        AdCannotBeSeen = 40,

        // Registration refusals.
        U17IsNotAllowed = 50,
        U15IsNotAllowed,
        EmailAlreadyUsed,
        PhoneNumberAlreadyUsed,
        /// <summary>
        /// PasswordAlreadyUsed is 54; with a byte base, any new code must stay within 0 to 255.
        /// </summary>
        PasswordAlreadyUsed
    }
}
