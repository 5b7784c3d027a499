/*
 * Page of domain invoices with the total count across all pages.
 */
namespace JalvaTro.Data.Models.Domain
{
    public class GetDomainInvoicesResponse
    {
        public int TotalCount { get; set; }
        public InvoiceViewModel[] Items { get; set; }
    }
}
