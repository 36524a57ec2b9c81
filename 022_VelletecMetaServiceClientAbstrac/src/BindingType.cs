namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Where a key is bound; the numbers are the meta service's wire codes and can be combined.
    /// </summary>
    [Flags]
    public enum BindingType
    {
        Unknown = 1,
        Internal = 2,
        Trusted = 4,
        Domain = 8,
        Public = 16
    }
}
