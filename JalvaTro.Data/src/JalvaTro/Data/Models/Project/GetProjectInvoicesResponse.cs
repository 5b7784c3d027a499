/*
 * Page of project invoices with their total count.
 */
using JalvaTro.Data.Models.Domain;

namespace JalvaTro.Data.Models.Project
{
    public class GetProjectInvoicesResponse
    {
        public int TotalCount { get; set; }
        public InvoiceViewModel[] Items { get; set; }
    }
}
