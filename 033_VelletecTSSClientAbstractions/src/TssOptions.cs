/*
 * Connection settings; TssPort starts at DefaultPort 2100, the same port SecurityId uses when an
 * address gives none.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public class TssOptions
    {
        public const int DefaultPort = 2100;

        public string TssHost { get; set; }
        public string TssDomain { get; set; }
        public int TssPort { get; set; } = DefaultPort;
    }
}
