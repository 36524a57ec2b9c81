/*
 * Six function kinds for GroupMenuManifest; Config is zero, the default.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public enum GroupMenuFunctionType
    {
        Config,
        Search,
        Statistics,
        SupportDocuments,
        Compilations,
        BackgroundJobs
    }
}
