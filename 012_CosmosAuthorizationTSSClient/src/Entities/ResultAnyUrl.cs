/*
 * A single boolean result, which is false until set.
 */
namespace Cosmos.Authorization.TSS.Client.Entities;

internal class ResultAnyUrl
{
    public bool Result { get; set; }
}
