/*
 * Plain settings bag of product, user, password and role, with no defaults or checks.
 */
namespace Velletec.TSS.Client.Abstractions
{
    public class TssProductConfiguration
    {
        public string Product { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
    }
}
