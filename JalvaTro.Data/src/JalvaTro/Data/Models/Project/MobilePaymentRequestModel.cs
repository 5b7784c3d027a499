/*
 * Mobile payment request carrying receipt data, with PaymentService defaulting to 1.
 */
namespace JalvaTro.Data.Models.Project
{
    public class MobilePaymentRequestModel
    {
        public int PaymentService { get; set; } = 1;
        public string ReceiptData { get; set; }
    }
}
