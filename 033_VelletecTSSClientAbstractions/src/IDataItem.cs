/*
 * One section/key/value entry returned by a data-item read.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public interface IDataItem
    {
        string Section { get; }
        string Key { get; }
        string Value { get; }
    }
}
