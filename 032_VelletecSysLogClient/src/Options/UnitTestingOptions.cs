/*
 * Settable unit-testing switch and target; Target starts as Custom, the enum's first member, which
 * equals DefaultTarget.
 */
namespace Velletec.SysLog.Client.Options
{
    public class UnitTestingOptions : IUnitTestingOptions
    {
        public const SysLoggerTarget DefaultTarget = SysLoggerTarget.Custom;

        public bool Enabled { get; set; }

        public SysLoggerTarget Target { get; set; }
    }
}
