/*
 * Function choices for CustomGroupMenuManifest; SelectPerson is the only value and so the default.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public enum CustomGroupMenuFunctionType
    {
        SelectPerson
    }
}
