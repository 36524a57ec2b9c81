/*
 * Base exception for the client. Each constructor sets Status: the message-only forms set a fresh
 * Status (Code Default, empty Description), and the status form uses the given Status.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Velletec.TSS.Client.Abstractions
{
    [ExcludeFromCodeCoverage]
    public class TssException : Exception
    {
        public TssException()
        {
            Status = new Status();
        }

        public TssException(string message)
            : base(message)
        {
            Status = new Status();
        }

        public TssException(string message, Exception innerException)
            : base(message, innerException)
        {
            Status = new Status();
        }

        /// <summary>
        /// The message comes from the status description; a null status passes a null message and
        /// leaves Status null.
        /// </summary>
        public TssException(Status status)
            : base(status?.Description)
        {
            Status = status;
        }

        public Status Status { get; }
    }
}
