/*
 * A single UseFormValidation flag; each implementing manifest's constructor sets it true.
 */
namespace WE.Flow.Html.Contracts.Manifests
{
    public interface IFormValidation
    {
        bool UseFormValidation { get; set; }
    }
}
