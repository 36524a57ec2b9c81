/*
 * Contract for producing a requested number of artifact strings asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client
{
	public interface IArtifactCreator
	{
		Task<IEnumerable<string>> CreateManyAsync(int numberOfArtifacts);
	}
}
