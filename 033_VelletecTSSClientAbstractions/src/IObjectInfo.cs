/*
 * Identifier and kind of one object returned by the enumeration calls.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public interface IObjectInfo
    {
        string Id { get; }

        SecurityObjectType Type { get; }
    }
}
