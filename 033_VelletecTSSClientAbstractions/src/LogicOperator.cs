/*
 * How several EnumFilter entries combine in the filtered enumeration calls.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public enum LogicOperator
    {
        And,
        Or,
    }
}
