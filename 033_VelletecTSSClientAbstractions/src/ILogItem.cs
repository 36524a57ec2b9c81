/*
 * One log entry: user, role, workstation, time as text, message text and a numeric type.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public interface ILogItem
    {
        string User { get; }
        string Role { get; }
        string Workstation { get; }
        string Time { get; }
        string Text { get; }
        int Type { get; }
    }
}
