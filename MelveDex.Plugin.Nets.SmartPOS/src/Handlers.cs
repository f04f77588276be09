using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using EU.Nets.Lab.Smartpos.Sdk.Payload;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.SmartPOS
{
    /// <summary>
    /// The payment app's payloads from the host's requests; amounts go in minor units.
    /// </summary>
    internal static class RequestHandler
    {
        public static PaymentData ConstructPurchaseRequest(PurchaseRequest request)
        {
            return new PaymentData { Amount = MinorUnits(request.Amount), Currency = request.CurrencyCode, Reference = request.TransactionId };
        }

        /// <summary>
        /// A refund, or a void sent as a refund of its amount.
        /// </summary>
        public static RefundData ConstructRefundRequest(TransactionRequest request)
        {
            return new RefundData { Amount = MinorUnits(request.Amount), Currency = request.CurrencyCode, Reference = request.TransactionId };
        }

        public static TransactionStatusRequest ConstructGetLastTransactionRequest()
        {
            return new TransactionStatusRequest();
        }

        private static long MinorUnits(decimal amount)
        {
            return (long)Math.Round(amount * 100M);
        }
    }

    /// <summary>
    /// The host's transaction responses from the payment app's results.
    /// </summary>
    internal static class ResponseHandler
    {
        private static bool signatureRequired;

        public static Context AppContext { get; private set; }

        public static void SetAppContext(Context appContext)
        {
            AppContext = appContext;
        }

        public static void SetSignatureRequired(bool required)
        {
            signatureRequired = required;
        }

        public static TransactionResponse ConstructPurchaseResponse(PaymentResult result, bool lastTransaction)
        {
            return Construct(result, TransactionType.Purchase, lastTransaction);
        }

        public static TransactionResponse ConstructRefundResponse(RefundResult result, bool lastTransaction)
        {
            return Construct(result, TransactionType.Refund, lastTransaction);
        }

        public static TransactionResponse ConstructLastTransactionResponse(IResultPayload result)
        {
            return Construct(result, result is RefundResult ? TransactionType.Refund : TransactionType.Purchase, true);
        }

        /// <summary>
        /// A signature is asked for on approved transactions when the host requires one.
        /// </summary>
        private static TransactionResponse Construct(IResultPayload result, TransactionType transactionType, bool lastTransaction)
        {
            return new TransactionResponse
            {
                TransactionType = transactionType,
                Approved = result.Approved,
                Amount = result.Amount * 0.01M,
                CurrencyCode = result.Currency,
                TransactionId = result.TransactionId,
                AuthorizationCode = result.AuthorizationCode,
                MaskedPan = result.MaskedPan,
                SignatureRequired = signatureRequired && result.Approved,
                IsLastTransaction = lastTransaction,
                ReceiptLines = ReceiptLines(result),
            };
        }

        /// <summary>
        /// The result's receipt, a plain line for each of its lines.
        /// </summary>
        public static List<ReceiptLine> ReceiptLines(IResultPayload result)
        {
            return result.Receipt.Select(line => new ReceiptLine { Line = line }).ToList();
        }
    }

    internal static class DataValidation
    {
        /// <summary>
        /// A purchase, refund or void needs an amount above zero and a three-letter currency.
        /// </summary>
        public static void ValidateRequest(TransactionRequest request)
        {
            if (request.Amount <= 0)
            {
                throw new EFTException(EFTException.EFTErrorCode.InvalidRequest, "The amount must be greater than zero.");
            }
            if (request.CurrencyCode?.Length != 3)
            {
                throw new EFTException(EFTException.EFTErrorCode.InvalidRequest, "The currency must be a three-letter code.");
            }
        }
    }
}
