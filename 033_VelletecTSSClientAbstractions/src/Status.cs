/*
 * Result code plus description, used for server replies and import results. Every constructor
 * turns a null description into an empty string.
 */
using System;

namespace Velletec.TSS.Client.Abstractions
{
    public class Status
    {
        public Status()
            :this(StatusCode.Default)
        {
        }

        /// <summary>
        /// Goes through Enum.Parse on the number's text; a number with no member, such as 77,
        /// yields that raw StatusCode value rather than failing.
        /// </summary>
        public Status(int code, string description = null)
            :this((StatusCode)Enum.Parse(typeof(StatusCode), code.ToString()), description)
        {
        }

        public Status(StatusCode code, string description = null)
        {
            Code = code;
            Description = description ?? string.Empty;
        }

        public StatusCode Code { get; set; }
        public string Description { get; set; }
    }
}
