/*
 * TssException holding both protocol version numbers: expected 3 and actual 2 give "Expected
 * version 3. Actual version 2." Status stays the base default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Velletec.TSS.Client.Abstractions
{
    [ExcludeFromCodeCoverage]
    public class TssProtocolVersionException : TssException
    {
        public TssProtocolVersionException(int expectedVersion, int actualVersion)
            : base($"Expected version {expectedVersion}. Actual version {actualVersion}.")
        {
            ExpectedVersion = expectedVersion;
            ActualVersion = actualVersion;
        }

        public int ActualVersion { get; }
        public int ExpectedVersion { get; }
    }
}
