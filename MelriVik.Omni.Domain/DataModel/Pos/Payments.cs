/*
 * Models tender types, payments and the tender and settlement data sent to the service's print
 * station. A PaymentLine wraps a Payment that starts with an empty TenderType and an empty
 * ReceiptInfo list. TenderLine carries much the same data in the flatter shape the print requests
 * take, with the EFT fields renamed and an EFTAuthorizationStatus in place of AuthorizationStatus.
 */
using System;
using System.Collections.Generic;
using MelriVik.Omni.Domain.DataModel.Base.Base;
using MelriVik.Omni.Domain.DataModel.Pos.Replication;
using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;

namespace MelriVik.Omni.Domain.DataModel.Pos.TenderTypes
{
    public enum TenderTypeFunction
    {
        Tender,
        EFT,
        Voucher,
    }

    public enum TenderTypeName
    {
        Cash,
        Card,
        Voucher,
    }

    public class TenderType
    {
        public string Id { get; set; }
        public TenderTypeName Name { get; set; }
        public TenderTypeFunction Function { get; set; }
    }
}

namespace MelriVik.Omni.Domain.DataModel.Pos.Payments
{
    /// <summary>
    /// Numbered as EFTAuthorizationStatus, which has no void states of its own.
    /// </summary>
    public enum AuthorizationStatus
    {
        /// <summary>
        /// Values 0 to 4 line up with EFTAuthorizationStatus, so a cast keeps them. VoidSucceeded
        /// and VoidFailed (5 and 6) have no member there, and EFTAuthorizationStatus.Voided (99)
        /// has none here.
        /// </summary>
        Unknown = 0,
        Approved = 1,
        Declined = 2,
        Error = 3,
        NoHostReply = 4,
        VoidSucceeded = 5,
        VoidFailed = 6,
    }

    public enum PaymentTransactionType
    {
        Payment,
        Refund,
        Void,
    }

    public class Payment
    {
        /// <summary>
        /// Not initialized, so it stays null until set; RetailTransaction.Calculate counts a null
        /// Amount as 0.
        /// </summary>
        public Money Amount { get; set; }
        public TenderType TenderType { get; set; } = new TenderType();
        public string StoreId { get; set; }
        public string TerminalId { get; set; }
        public string StaffId { get; set; }
        public string TransactionId { get; set; }
        public DateTime DateTime { get; set; }
        public AuthorizationStatus AuthorizationStatus { get; set; }
        public PaymentTransactionType TransactionType { get; set; }
        /// <summary>
        /// Key and value pairs, of the same ReceiptInfo type that TenderLine and
        /// PrintSettlementRequest carry.
        /// </summary>
        public List<ReceiptInfo> ReceiptInfo { get; set; } = new List<ReceiptInfo>();
        public string EFTMessage { get; set; }
        public string AuthenticationCode { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string EFTTransactionId { get; set; }
        public string VerificationMethod { get; set; }
    }

    public class PaymentLine
    {
        /// <summary>
        /// Starts with a fresh Payment, so line.Payment is not null unless replaced;
        /// RetailTransaction.Calculate reads it without a null check.
        /// </summary>
        public Payment Payment { get; set; } = new Payment();
    }
}

namespace MelriVik.Omni.Domain.DataModel.Pos.Replication
{
    public enum PrintMethod
    {
        Normal,
        Email,
    }

    public enum EFTAuthorizationStatus
    {
        Unknown = 0,
        Approved = 1,
        Declined = 2,
        Error = 3,
        NoHostReply = 4,
        Voided = 99,
    }

    public class ReceiptInfo
    {
        /// <summary>
        /// The only constructor, so each entry is created with its key and value.
        /// </summary>
        public ReceiptInfo(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A tender line as the service's print station takes it.
    /// </summary>
    public class TenderLine
    {
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Not initialized here, unlike Payment.ReceiptInfo and PrintSettlementRequest.ReceiptInfo,
        /// so it is null until assigned.
        /// </summary>
        public List<ReceiptInfo> ReceiptInfo { get; set; }
        public string StaffId { get; set; }
        public string StoreId { get; set; }
        public string TerminalId { get; set; }
        public string TransactionId { get; set; }
        /// <summary>
        /// Typed as TenderTypeName, not as a string id, so only Cash, Card and Voucher can be
        /// expressed.
        /// </summary>
        public TenderTypeName TenderTypeId { get; set; }
        public string EFTMessage { get; set; }
        public string EFTAuthCode { get; set; }
        public EFTAuthorizationStatus EFTAuthStatus { get; set; }
        public string EFTCardName { get; set; }
        public string EFTCardNumber { get; set; }
        public string EFTCardType { get; set; }
        public string EFTTransactionId { get; set; }
        public string EFTVerificationMethod { get; set; }
    }

    public class PrintSettlementRequest
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string PrinterName { get; set; }
        public PrintMethod PrintMethod { get; set; }
        public string StaffId { get; set; }
        public string StoreId { get; set; }
        public string TerminalId { get; set; }
        public List<ReceiptInfo> ReceiptInfo { get; set; } = new List<ReceiptInfo>();
    }
}
