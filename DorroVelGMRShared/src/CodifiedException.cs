/*
 * Exception that carries an ErrorCode; no message is passed to the base Exception.
 */
using System;

namespace DorroVel.GMR.Shared
{
    public class CodifiedException : Exception
    {
        public ErrorCode Code { get; set; }

        public CodifiedException(ErrorCode code)
        {
            Code = code;
        }
    }
}
