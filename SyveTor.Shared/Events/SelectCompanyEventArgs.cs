/*
 * Immutable event data for a company selection: the company id, a list entry that may be null
 * independently of the id, and a Submit flag.
 */
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Shared.Events;

public class SelectCompanyEventArgs
{
    public int CompanyId { get; }
    public CompanyListDto? Company { get; }
    public bool Submit { get; }

    public SelectCompanyEventArgs(int companyId, CompanyListDto? company, bool submit)
    {
        CompanyId = companyId;
        Company = company;
        Submit = submit;
    }
}
