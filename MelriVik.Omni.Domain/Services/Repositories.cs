/*
 * Declares the repository interfaces the domain reaches data through: member contacts, loyalty
 * offers and sales entries, recommendations, terminals, tender types and transactions.
 * ITransactionRepository covers calculating, posting, suspending and finding transactions, and
 * five of its eight methods take the local transaction repository alongside the transaction.
 * IRemoteTransactionRepository groups the calls that print, report, change shifts or e-mail
 * through the service. It returns receipts as PrintLine lists ready for a PrinterBase.
 */
using System.Collections.Generic;
using MelriVik.Omni.Domain.DataModel.Base.Retail;
using MelriVik.Omni.Domain.DataModel.Base.SalesEntries;
using MelriVik.Omni.Domain.DataModel.Loyalty.Members;

namespace MelriVik.Omni.Domain.Services.Loyalty.MemberContacts
{
    public interface IMemberContactRepository
    {
        /// <summary>
        /// The default of 500 is compiled into each call site, so changing it takes effect only
        /// where callers are rebuilt.
        /// </summary>
        List<MemberContact> ContactSearch(ContactSearchType searchType, string search, int maxNumberOfRowsReturned = 500);
        MemberContact ContactGetByCardId(string cardId, int numberOfTransReturned);
    }
}

namespace MelriVik.Omni.Domain.Services.Pos.LoyaltyContacts
{
    public interface ILoyaltyContactRepository
    {
        List<PublishedOffer> GetPublishedOffers(string cardId, string itemId);
        List<SalesEntry> GetSalesEntriesByCardId(string cardId, int maxNumberOfEntries);
        SalesEntry GetSalesEntryById(string entryId, DocumentIdType type);
    }
}

namespace MelriVik.Omni.Domain.Services.Pos.Recommendations
{
    public interface IRecommendationsRepository
    {
        List<string> GetRecommendedItemIDList(string userID, string storeID, List<string> itemIDs);
        bool IsActive();
    }
}

namespace MelriVik.Omni.Domain.Services.Pos.Terminals
{
    public interface ITerminalRepository
    {
        string GetLastReceiptID(string terminalId);
    }

    /// <summary>
    /// The terminal repository of the service.
    /// </summary>
    public interface IRemoteTerminalRepository : ITerminalRepository
    {
    }
}

namespace MelriVik.Omni.Domain.Services.Pos.TenderTypes
{
    using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;

    public interface ITenderTypeRepository
    {
        /// <summary>
        /// Chosen by function, store, and whether a foreign-currency or default type is wanted. The
        /// result's Id is a string, while its Name can only be Cash, Card or Voucher.
        /// </summary>
        TenderType GetTenderType(TenderTypeFunction function, bool foreignCurrency, string storeId, bool defaultType);
    }
}

namespace MelriVik.Omni.Domain.Services.Pos.Transactions
{
    using MelriVik.Omni.Domain.DataModel.Pos.Payments;
    using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;
    using MelriVik.Omni.Domain.DataModel.Pos.Transactions;
    using MelriVik.Omni.Domain.DataModel.Base.Printer;
    using MelriVik.Omni.Domain.Services.Pos.TenderTypes;

    /// <summary>
    /// The POS's own store of the transaction in progress.
    /// </summary>
    public interface ILocalTransactionRepository
    {
        /// <summary>
        /// The only member, so RecoverRetailTransaction is all that the transaction calls can use
        /// of the local repository through this type.
        /// </summary>
        void RecoverRetailTransaction(RetailTransaction retailTransaction);
    }

    public interface ITransactionRepository
    {
        RetailTransactionActionResult CalculateRefundTransaction(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository);
        RetailTransactionActionResult RetailTransactionCalc(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository);
        RetailTransactionActionResult PostRetailTransaction(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository);
        RetailTransactionActionResult TransactionPostPreCalc(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository, ITenderTypeRepository tenderTypeRepository);
        void SuspendRetailTransaction(RetailTransaction retailTransaction, string identifier);
        List<SuspendedTransaction> GetAllSuspendedTransactions(string storeId);
        RetailTransaction GetSuspendedRetailTransaction(string id, ILocalTransactionRepository localTransactionRepository);
        RetailTransaction GetTransactionByReceiptNumber(string storeId, string terminalId, string receiptNumber);
    }

    /// <summary>
    /// What only the service does: its printing, shifts and e-mail.
    /// </summary>
    public interface IRemoteTransactionRepository
    {
        /// <summary>
        /// Returns a string, while PrintBuffer and PrintXZReport return PrintLine lists; the two
        /// bools ask for customer and merchant payment receipt copies.
        /// </summary>
        string PrintReceipt(string storeId, string terminalId, string transactionNumber, bool printCustomerPaymentReceiptCopy, bool printMerchantPaymentReceiptCopy);
        List<PrintLine> PrintXZReport(string storeId, string terminalId, string staffId, bool isXreport);
        /// <summary>
        /// Takes a bool where ShiftRequest carries a ShiftAction, so callers must map Fill and Drop
        /// onto IsFloatEntry.
        /// </summary>
        bool ShiftChange(string storeId, string terminalId, string staffId, decimal amount, bool IsFloatEntry, TenderTypeName tenderTypeName);
        /// <summary>
        /// Same shape as the result of PrintLine.ConvertNavToBaseReceipt: one inner list per page,
        /// each of them one receipt to pass to PrinterBase.PrintReceipt.
        /// </summary>
        List<List<PrintLine>> PrintBuffer(string storeId, string terminalId, string transactionNumber);
        bool EmailReceipt(string storeId, string terminalId, string transactionId, string eMail);
        string PrintTenderReceipt(PaymentLine tenderLine, bool printAsCopy, bool printCustomerPaymentReceiptCopy, bool printMerchantPaymentReceiptCopy);
        /// <summary>
        /// Takes a dictionary where PrintSettlementRequest holds ReceiptInfo key and value pairs; a
        /// Dictionary cannot hold duplicate keys.
        /// </summary>
        void PrintSettlement(string storeId, string terminalId, string staffId, Dictionary<string, string> receiptInfo);
    }
}
