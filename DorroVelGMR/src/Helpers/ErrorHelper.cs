/*
 * Turns an error code into user-facing text read from the Android string resources through the
 * application-wide context, so callers need no activity of their own.
 */
using System;
using Android.App;
using DorroVel.GMR.Shared;

namespace DorroVel.GMR.Helpers
{
    /// <summary>
    /// Maps a shared error code to a localised message; any code not listed here falls back to the
    /// generic default text.
    /// </summary>
    internal class ErrorHelper
    {
        /// <summary>
        /// The string is looked up on every call rather than cached, so the result follows
        /// whichever resource set the device currently selects, such as after a language change.
        /// </summary>
        internal static string GetErrorFromCode(ErrorCode code)
        {
            // Codes with no case of their own, such as TimeOut, reach the default branch and get
            // the generic text.
            switch (code)
            {
                case ErrorCode.TechnicalError:
                    return Application.Context.Resources.GetString(Resource.String.ErrorTechnicalError);
                case ErrorCode.ConnectionError:
                    return Application.Context.Resources.GetString(Resource.String.ErrorConnectionError);
                case ErrorCode.AdCannotBeSeen:
                    return Application.Context.Resources.GetString(Resource.String.ErrorAdCannotBeSeen);
                // The two age codes map to separate strings, ErrorU17 and ErrorU15, rather than to
                // one shared message.
                case ErrorCode.U17IsNotAllowed:
                    return Application.Context.Resources.GetString(Resource.String.ErrorU17);
                case ErrorCode.U15IsNotAllowed:
                    return Application.Context.Resources.GetString(Resource.String.ErrorU15);
                case ErrorCode.EmailAlreadyUsed:
                    return Application.Context.Resources.GetString(Resource.String.ErrorEmailAlreadyUsed);
                case ErrorCode.PhoneNumberAlreadyUsed:
                    return Application.Context.Resources.GetString(Resource.String.ErrorPhoneNumberAlreadyUsed);
                case ErrorCode.PasswordAlreadyUsed:
                    return Application.Context.Resources.GetString(Resource.String.ErrorPasswordAlreadyUsed);
                default:
                    return Application.Context.Resources.GetString(Resource.String.ErrorDefaultError);
            }
        }
    }
}
