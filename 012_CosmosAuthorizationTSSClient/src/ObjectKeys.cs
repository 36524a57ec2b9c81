/*
 * Public string constants for object keys. Most values equal their field names, but six do not:
 * EndTime, StartTime, Product, Tss, Idp and PersonId. Lookups must therefore use these constants
 * rather than the field names.
 */
namespace Cosmos.Authorization.TSS.Client;

public static class ObjectKeys
{
    public const string Create = "Create";
    public const string Data = "Data";
    public const string Disabled = "Disabled";
    /// <summary>
    /// The value is "ETime", which differs from the field name.
    /// </summary>
    public const string EndTime = "ETime";
    public const string Name = "Name";
    public const string Hidden = "Hidden";
    public const string MaxNoLogonPeriod = "MaxNoLogonPeriod";
    public const string PasswordWeb = "PasswordWeb";
    /// <summary>
    /// The value is "Products", the same string as ObjectSections.Products.
    /// </summary>
    public const string Product = "Products";
    public const string RoleWeb = "RoleWeb";
    public const string StartTime = "STime";
    public const string Token = "Token";
    public const string UserWeb = "UserWeb";
    public const string Ssn = "Ssn";
    public const string SsnNormalized = "SsnNormalized";
    public const string HsaId = "HsaId";
    public const string HsaIdNormalized = "HsaIdNormalized";
    public const string Description = "Description";
    public const string Tss = "TSS";
    public const string Certificate = "Certificate";
    public const string Idp = "IDP";
    public const string External = "External";
    public const string PswChangedTime = "PswChangedTime";
    public const string LastLogonTime = "LastLogonTime";
    public const string UserIsLocked = "UserIsLocked";
    /// <summary>
    /// The field PersonId holds "PID".
    /// </summary>
    public const string PersonId = "PID";
}
