// Plain stand-in for the Nets payment app (device): answers a request intent with a result intent and
// result code, approving every payment and refund, and gives back the last one when asked.
using Android.Content;
using EU.Nets.Lab.Smartpos.Sdk.Client;
using EU.Nets.Lab.Smartpos.Sdk.Payload;

namespace Stubs.Nets
{
    public class PaymentApp
    {
        private TransactionResult last;
        private int sequence;

        public Intent Handle(Intent request, out int resultCode)
        {
            resultCode = LegacyClient.ResultOk;
            var data = request.Extras.Get(LegacyClient.RequestExtra) as TransactionData;
            switch (request.Action)
            {
                case LegacyClient.PaymentAction:
                    return new Intent(request.Action).PutExtra(LegacyClient.PaymentResultExtra, last = Approve(new PaymentResult(), data, "PURCHASE"));
                case LegacyClient.RefundAction:
                    return new Intent(request.Action).PutExtra(LegacyClient.RefundResultExtra, last = Approve(new RefundResult(), data, "REFUND"));
                default:
                    return new Intent(request.Action).PutExtra(LegacyClient.StatusResultExtra, last);
            }
        }

        private TransactionResult Approve(TransactionResult result, TransactionData data, string title)
        {
            sequence++;
            result.Approved = true;
            result.Amount = data.Amount;
            result.Currency = data.Currency;
            result.Reference = data.Reference;
            result.TransactionId = $"{sequence:D6}";
            result.AuthorizationCode = $"A{sequence * 7919 % 100000:D5}";
            result.MaskedPan = "************0119";
            result.Receipt.AddRange(new[] { "NETS SMARTPOS", title, $"{data.Currency} {data.Amount / 100M:0.00}", "", "APPROVED", $"AUTH {result.AuthorizationCode}", $"CARD {result.MaskedPan}" });
            return result;
        }
    }
}
