/*
 * Public string constants naming object sections. Each value equals its field name except Css,
 * whose value is the upper-case "CSS".
 */
namespace Cosmos.Authorization.TSS.Client.Constants;

public static class ObjectSections
{
    public const string Authentication = "Authentication";
    public const string Authority = "Authority";
    public const string Changed = "Changed";
    public const string Createable = "Createable";
    public const string Css = "CSS";
    public const string Logon = "Logon";
    public const string Object = "Object";
    public const string Products = "Products";
}
