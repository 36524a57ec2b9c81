/*
 * A contract with one asynchronous method, ShowErrorDetails, that returns a boolean.
 */
using System.Threading.Tasks;

namespace WE.Flow.Html.Contracts.Interfaces
{
    public interface IErrorDetailsControl
    {
        Task<bool> ShowErrorDetails();
    }
}
