/*
 * Invoice view for a domain or project, with amount including VAT, currency, due and payment
 * dates, state and attachments.
 */
using System;

namespace JalvaTro.Data.Models.Domain
{
    public class InvoiceViewModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Both DomainId and ProjectId are nullable, so an invoice can carry either one, both or
        /// neither.
        /// </summary>
        public int? DomainId { get; set; }
        public string DomainDisplayName { get; set; }
        public int? ProjectId { get; set; }
        public string Number { get; set; }
        public string ProjectLanguage { get; set; }
        public string ProjectName { get; set; }
        public string Description { get; set; }
        public double AmountIncVat { get; set; }
        public int Currency { get; set; }
        public string CurrencyDisplayName { get; set; }
        /// <summary>
        /// DueDate is a typed DateTime, while PaymentDate below is a string and so carries no date
        /// type.
        /// </summary>
        public DateTime DueDate { get; set; }
        public string PaymentDate { get; set; }
        public int InvoiceState { get; set; }
        public string InvoiceStateName { get; set; }
        public InvoiceAttachmentViewModel[] Attachments { get; set; }
    }
}
