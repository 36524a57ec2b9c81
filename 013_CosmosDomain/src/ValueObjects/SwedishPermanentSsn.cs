/*
 * Swedish SSN built with fresh options that disallow temporary numbers.
 */
namespace Cosmos.Domain.ValueObjects;

public class SwedishPermanentSsn : SwedishSsn
{
	public SwedishPermanentSsn(string id) : base(id, new SsnOptions { AllowTemporary = false }) { }
}
