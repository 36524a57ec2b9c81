/*
 * TssException carrying the server Status and an object Id; its message is the status description.
 */
using System.Diagnostics.CodeAnalysis;

namespace Velletec.TSS.Client.Abstractions
{
    [ExcludeFromCodeCoverage]
    public class TssOpenException : TssException
    {
        public TssOpenException(Status status, string id) : base(status)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
