/*
 * Asynchronous checks for a feature by its meta key, and for production or development mode.
 */
using System.Threading.Tasks;

namespace WE.Flow.Html.Contracts.Interfaces
{
    public interface IFeatureControlLite
    {
        Task<bool> HasFeatureAsync(string featureMetaKey);
        Task<bool> ProductionMode();
        Task<bool> DevelopmentMode();
    }
}
