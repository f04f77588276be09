/*
 * Sends point-of-sale transaction, shift and printing requests to a remote service and turns the
 * replies into domain objects. Each public method wraps its arguments in an anonymous object whose
 * property names follow the parameter names, then passes it with an action name to the inherited
 * PostData and returns the typed reply. Replies to calculate, refund, post, pre-calc and
 * suspended-fetch calls go through RecoverRetailTransaction. It copies state from the transaction
 * that was sent back onto the returned one, reloads the customer or loyalty contact, lets the
 * local repository restore its data and recalculates. Print methods build PrintLine receipts with
 * PrintLine.ConvertNavToBaseReceipt and fill image lines from logos cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriVik.Omni.Domain.DataModel.Base.Base;
using MelriVik.Omni.Domain.DataModel.Base.Printer;
using MelriVik.Omni.Domain.DataModel.Base.Retail;
using MelriVik.Omni.Domain.DataModel.Base.Setup;
using MelriVik.Omni.Domain.DataModel.Pos.Payments;
using MelriVik.Omni.Domain.DataModel.Pos.Replication;
using MelriVik.Omni.Domain.DataModel.Pos.TenderTypes;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions;
using MelriVik.Omni.Domain.DataModel.Pos.Transactions.Serialization;
using MelriVik.Omni.Domain.Services.Pos.TenderTypes;
using MelriVik.Omni.Domain.Services.Pos.Transactions;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Base;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Loyalty.Members;
using MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Customers;
using Newtonsoft.Json;
using Plugin.Settings;

namespace MelriVik.Omni.Infrastructure.Data.Omniservice.Pos.Transactions
{
    /// <summary>
    /// Implementation of the Transaction interface for the Omni webservice.
    /// </summary>
    public class TransactionRepository : BaseRepository, IRemoteTransactionRepository, ITransactionRepository
    {
        /// <summary>
        /// Cache for the logo that PrintBuffer looks up by media id, with the id it belongs to. A
        /// different media id replaces both.
        /// </summary>
        private static string base64Logo;
        private static string logoMediaId;
        /// <summary>
        /// Cache for the store logo that AddStoreLogoToReceipt uses, keyed by the store id it was
        /// fetched for.
        /// </summary>
        private static string storeLogo;
        private static string logoStoreId;

        /// <summary>
        /// Asks the service to calculate a refund. Tender lines are taken off before the call and
        /// put back after it, so the request carries an empty tender list.
        /// </summary>
        public RetailTransactionActionResult CalculateRefundTransaction(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository)
        {
            // The lines are copied before Clear, because the copy is the only place they survive
            // the call.
            var tenderLines = new List<PaymentLine>();
            tenderLines.AddRange(retailTransaction.TenderLines);
            retailTransaction.TenderLines.Clear();

            const string actionName = "TransactionRefund";
            var data = new
            {
                retailTransaction
            };

            RetailTransactionActionResult transactionActionResult = PostData<RetailTransactionActionResult>(data, actionName);
            // Recovery gives the result the input's Id, dates and tender list. That list is the
            // one just emptied, so it is still empty here.
            transactionActionResult = RecoverRetailTransaction(transactionActionResult, retailTransaction, localTransactionRepository);
            transactionActionResult.Transaction.TenderLines.AddRange(tenderLines);
            // Recovery already ran Calculate while the tender lines were empty. This second call
            // recalculates with the payments appended.
            transactionActionResult.Transaction.Calculate();
            return transactionActionResult;
        }

        /// <summary>
        /// Same flow as CalculateRefundTransaction under the TransactionCalc action. It also keeps
        /// the caller's receipt number, which recovery does not copy.
        /// </summary>
        public RetailTransactionActionResult RetailTransactionCalc(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository)
        {
            var tenderLines = new List<PaymentLine>();
            tenderLines.AddRange(retailTransaction.TenderLines);
            retailTransaction.TenderLines.Clear();
            // Saved before the call and written back afterwards, so whatever receipt number the
            // service returns is replaced by the local one.
            var receiptNumber = retailTransaction.ReceiptNumber;
            const string actionName = "TransactionCalc";
            var data = new
            {
                retailTransaction
            };

            RetailTransactionActionResult transactionActionResult = PostData<RetailTransactionActionResult>(data, actionName);
            transactionActionResult = RecoverRetailTransaction(transactionActionResult, retailTransaction, localTransactionRepository);
            transactionActionResult.Transaction.ReceiptNumber = receiptNumber;
            transactionActionResult.Transaction.TenderLines.AddRange(tenderLines);
            transactionActionResult.Transaction.Calculate();
            return transactionActionResult;
        }

        /// <summary>
        /// Posts the transaction with its tender lines as they are, then recovers the reply against
        /// the sent transaction.
        /// </summary>
        public RetailTransactionActionResult PostRetailTransaction(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository)
        {
            const string actionName = "TransactionPost";
            var data = new
            {
                retailTransaction
            };
            return RecoverRetailTransaction(PostData<RetailTransactionActionResult>(data, actionName), retailTransaction, localTransactionRepository);
        }

        /// <summary>
        /// FixPostTransaction changes the passed transaction in place and returns it. The same
        /// object is therefore both sent and used as the old transaction during recovery.
        /// </summary>
        public RetailTransactionActionResult TransactionPostPreCalc(RetailTransaction retailTransaction, ILocalTransactionRepository localTransactionRepository, ITenderTypeRepository tenderTypeRepository)
        {
            const string actionName = "TransactionPostPreCalc"; //A read call still
            var data = new
            {
                retailTransaction = FixPostTransaction(retailTransaction, tenderTypeRepository)
            };

            return RecoverRetailTransaction(PostData<RetailTransactionActionResult>(data, actionName), retailTransaction, localTransactionRepository);
        }

        /// <summary>
        /// The service reply is read but discarded, so the caller gets no result from the suspend.
        /// </summary>
        public void SuspendRetailTransaction(RetailTransaction retailTransaction, string identifier)
        {
            const string actionName = "TransactionSuspend";
            var data = new
            {
                retailTransaction,
                identifier
            };

            PostData<RetailTransactionActionResult>(data, actionName);
        }

        /// <summary>
        /// Returns the deserialized list as PostData gives it, without recovery or recalculation.
        /// </summary>
        public List<SuspendedTransaction> GetAllSuspendedTransactions(string storeId)
        {
            const string actionName = "SuspendedTransactionsByStoreId";
            var data = new
            {
                storeId
            };
            return PostData<List<SuspendedTransaction>>(data, actionName);
        }

        /// <summary>
        /// Passes null as the old transaction, so recovery strips braces from the returned Id. It
        /// also loads the customer or loyalty contact again from their repositories instead of
        /// copying them.
        /// </summary>
        public RetailTransaction GetSuspendedRetailTransaction(string id, ILocalTransactionRepository localTransactionRepository)
        {
            const string actionName = "TransactionGetSuspended";
            var data = new
            {
                id
            };

            return RecoverRetailTransaction(PostData<RetailTransactionActionResult>(data, actionName), null, localTransactionRepository).Transaction;
        }

        /// <summary>
        /// Unlike the calculate and suspend calls, this result skips recovery, so no local state is
        /// restored and Calculate is not called.
        /// </summary>
        public RetailTransaction GetTransactionByReceiptNumber(string storeId, string terminalId, string receiptNumber)
        {
            const string actionName = "TransactionByReceiptNumber";

            var data = new
            {
                storeId,
                terminalId,
                receiptNumber
            };

            return PostData<RetailTransaction>(data, actionName);
        }

        /// <summary>
        /// Fills only the first Image line of a receipt, and only when its Base64Image is empty or
        /// "0". An image line that already holds a logo is left alone.
        /// </summary>
        private void AddStoreLogoToReceipt(List<PrintLine> receiptLines, string storeId)
        {
            var logoPrintLine = receiptLines.FirstOrDefault(x => x.LineType == PrintLineType.Image);
            if (logoPrintLine != null && (string.IsNullOrEmpty(logoPrintLine.Base64Image) || logoPrintLine.Base64Image == "0"))
            {
                // The store logo is cached in static fields shared by every instance, apart from the
                // media-id logo, so it is fetched again only when the store changes. If the fetch
                // returns null, nothing is cached and the next call tries again.
                if (string.IsNullOrEmpty(storeLogo) || logoStoreId != storeId)
                {
                    // Fetched at 500 by 500. A null result leaves the print line, storeLogo and
                    // logoStoreId unchanged.
                    var logo = new Images.ImagePosRepository().ImagePrinterLogoGetByStoreId(storeId, new ImageSize(500, 500));
                    if (logo != null)
                    {
                        storeLogo = logo.Image;
                        logoStoreId = storeId;
                        logoPrintLine.Base64Image = logo.Image;
                    }
                }
                else
                {
                    logoPrintLine.Base64Image = storeLogo;
                }
            }
        }

        /// <summary>
        /// Print receipt  for transaction in store and terminal with transactionNumber
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="terminalId"></param>
        /// <param name="transactionNumber"></param>
        /// <param name="printCustomerPaymentReceiptCopy"></param>
        /// <param name="printMerchantPaymentReceiptCopy"></param>
        /// <returns></returns>
        public string PrintReceipt(string storeId, string terminalId, string transactionNumber, bool printCustomerPaymentReceiptCopy, bool printMerchantPaymentReceiptCopy)
        {
            // Only store, terminal and transaction number are sent. The service returns the
            // receipt as a string.
            var request = new PrinterRequest
            {
                StoreNo = storeId,
                TerminalNo = terminalId,
                TransactionNo = transactionNumber
            };

            const string actionName = "PrintReceipt";
            var data = new
            {
                request
            };

            return PostData<string>(data, actionName);
        }

        /// <summary>
        /// Print X or Z report
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="terminalId"></param>
        /// <param name="staffId"></param>
        /// <param name="isXreport"></param>
        /// <returns></returns>
        public List<PrintLine> PrintXZReport(string storeId, string terminalId, string staffId, bool isXreport)
        {
            // Requests an end-of-day report. isXreport chooses between the X and Z variants on the
            // service side.
            const string actionName = "EodReport";
            var request = new EodReportRequest();
            request.StoreNo = storeId;
            request.TerminalNo = terminalId;
            request.StaffId = staffId;
            request.IsXReport = isXreport;

            var data = new
            {
                request
            };

            // Each response line is copied field by field into a NavPrintBuffer so the shared
            // converter can build PrintLine receipts from it.
            var result = PostData<List<EodReportRepsonse>>(data, actionName);
            var buffer = new List<NavPrintBuffer>();
            foreach (var line in result)
            {
                buffer.Add(new NavPrintBuffer
                {
                    Text = line.Text,
                    LineType = line.LineType,
                    Width = line.Width,
                    Height = line.Height,
                    BCPos = line.BCPos,
                    BCType = line.BCType,
                    BufferIndex = line.BufferIndex,
                    HostID = line.HostId,
                    LineNo = line.PrintedLineNo,
                    PageNo = line.PageNo,
                    ProfileID = line.ProfileId,
                    StationNo = line.StationNo,
                    TransactionNo = line.TransactionNo,
                    TransactionType = line.TransactionType
                });
            }

            // Only the first converted receipt is returned, with the store logo applied. An empty
            // conversion gives an empty list.
            var normalReceipt = PrintLine.ConvertNavToBaseReceipt(buffer, "");
            if (normalReceipt.Any())
            {
                AddStoreLogoToReceipt(normalReceipt[0], storeId);
                return normalReceipt[0];
            }
            return new List<PrintLine>();
        }

        /// <summary>
        /// Change shift
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="terminalId"></param>
        /// <param name="staffId"></param>
        /// <param name="amount"></param>
        /// <param name="IsFloatEntry"></param>
        /// <param name="tenderTypeName"></param>
        /// <returns></returns>
        public bool ShiftChange(string storeId, string terminalId, string staffId, decimal amount, bool IsFloatEntry, TenderTypeName tenderTypeName)
        {
            // Records a cash movement for the shift. IsFloatEntry true sends Fill and false sends
            // Drop, together with the amount and tender type.
            const string actionName = "ShiftEntry";
            var request = new ShiftRequest();
            request.StoreNo = storeId;
            request.TerminalNo = terminalId;
            request.StaffId = staffId;
            request.Amount = amount;
            request.ShiftAction = IsFloatEntry ? ShiftAction.Fill : ShiftAction.Drop;
            request.TenderTypeId = tenderTypeName;
            var data = new
            {
                request
            };

            return PostData<bool>(data, actionName);
        }

        /// <summary>
        /// Print from POS buffer
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="terminalId"></param>
        /// <param name="transactionNumber"></param>
        /// <returns></returns>
        public List<List<PrintLine>> PrintBuffer(string storeId, string terminalId, string transactionNumber)
        {
            // Fetches the print buffer for one transaction and returns one list of print lines per
            // receipt.
            const string actionName = "PrintBuffer";
            var data = new
            {
                storeId,
                terminalId,
                transactionNumber
            };

            var buff = PostData<List<PrintBufferResponse>>(data, actionName);
            List<List<PrintLine>> normalReceipt;

            // A reply of exactly one line whose LineType is 99 is read as a whole NavPrintJob
            // serialized in its Text. Any other reply is converted line by line.
            if (buff.Count == 1 && buff[0].LineType == 99)
            {
                var navPrintJob = JsonConvert.DeserializeObject<NavPrintJob>(buff[0].Text);
                normalReceipt = PrintLine.ConvertNavToBaseReceipt(navPrintJob.PrintBuffer, "");

                if (!string.IsNullOrEmpty(navPrintJob.PrinterSettings.Logo))
                {
                    // The media id is the text between the first '{' and the first '}'. For
                    // "x{ABC}", start is 2 and end is 4, giving Substring(2, 3) = "ABC". With no
                    // '}', end is -2 and the check fails. At least two characters must sit between
                    // the braces for the check to pass.
                    var logoIndexStart = navPrintJob.PrinterSettings.Logo.IndexOf('{') + 1;
                    var logoIndexEnd = navPrintJob.PrinterSettings.Logo.IndexOf('}') - 1;
                    if (logoIndexEnd > logoIndexStart)
                    {
                        var mediaId = navPrintJob.PrinterSettings.Logo.Substring(logoIndexStart, logoIndexEnd - logoIndexStart + 1);
                        // Fetches the logo only when the cache is empty or the media id has
                        // changed. Otherwise every receipt reuses the cached image.
                        if (string.IsNullOrEmpty(base64Logo) || logoMediaId != mediaId)
                        {
                            var logo = new Images.ImagePosRepository().ImageGetByMediaId(mediaId, new ImageSize(500, 500));
                            // A failed fetch stores null but still records the media id. Because
                            // the cache is then empty, the next call with the same id tries again.
                            base64Logo = logo?.Image;
                            logoMediaId = mediaId;
                        }

                        if (!string.IsNullOrEmpty(base64Logo))
                        {
                            // Puts the logo on the first Image line of each receipt. Receipts
                            // without an image line are skipped.
                            foreach (var receipt in normalReceipt)
                            {
                                var logoPrintLine = receipt.FirstOrDefault(x => x.LineType == PrintLineType.Image);
                                if (logoPrintLine != null)
                                {
                                    logoPrintLine.Base64Image = base64Logo;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var buffer = new List<NavPrintBuffer>();

                foreach (var line in buff)
                {
                    // SetBackPrinting comes as a number in the response. Any value of 1 or more
                    // becomes true.
                    buffer.Add(new NavPrintBuffer
                    {
                        Text = line.Text,
                        LineType = line.LineType,
                        Width = line.Width,
                        Height = line.Height,
                        BCPos = line.BCPos,
                        BCType = line.BCType,
                        BufferIndex = line.BufferIndex,
                        HostID = line.HostId,
                        LineNo = line.PrintedLineNo,
                        PageNo = line.PageNo,
                        ProfileID = line.ProfileId,
                        SetBackPrinting = line.SetBackPrinting >= 1,
                        StationNo = line.StationNo,
                        TransactionNo = line.TransactionNo,
                        TransactionType = line.TransactionType
                    });
                }

                normalReceipt = PrintLine.ConvertNavToBaseReceipt(buffer, "");
            }

            // Runs for every receipt after either branch. It only fills image lines still empty or
            // "0", so a media-id logo set above is kept.
            foreach (var receipt in normalReceipt)
            {
                AddStoreLogoToReceipt(receipt, storeId);
            }
            return normalReceipt;
        }

        /// <summary>
        /// Email receipt
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="terminalId"></param>
        /// <param name="transactionId"></param>
        /// <param name="eMail"></param>
        /// <returns></returns>
        public bool EmailReceipt(string storeId, string terminalId, string transactionId, string eMail)
        {
            // Asks the service to email the receipt of the given transaction to the given address
            // and returns its success flag.
            const string actionName = "EmailReceipt";
            var data = new
            {
                storeId,
                terminalId,
                transactionId,
                eMail
            };

            return PostData<bool>(data, actionName);
        }

        /// <summary>
        /// Print receipt
        /// </summary>
        /// <param name="tenderLine"></param>
        /// <param name="printAsCopy"></param>
        /// <param name="printCustomerPaymentReceiptCopy"></param>
        /// <param name="printMerchantPaymentReceiptCopy"></param>
        /// <returns></returns>
        public string PrintTenderReceipt(PaymentLine tenderLine, bool printAsCopy, bool printCustomerPaymentReceiptCopy, bool printMerchantPaymentReceiptCopy)
        {
            // Builds a tender receipt request from the payment on the tender line. The copy flags
            // are mapped to a receipt code below.
            var request = new PrintTenderRequest
            {
                TerminalId = tenderLine.Payment.TerminalId,
                StoreId = tenderLine.Payment.StoreId,
                StaffId = tenderLine.Payment.StaffId,
                PrintMethod = PrintMethod.Normal,
                PrintAsCopy = printAsCopy
            };

            // Both flags give PrintBoth, one flag gives its single side, and neither gives
            // DoNotPrint.
            if (printCustomerPaymentReceiptCopy & printMerchantPaymentReceiptCopy)
            {
                request.PrintPaymentReceiptCode = PrintPaymentReceiptCode.PrintBoth;
            }
            else if (printCustomerPaymentReceiptCopy)
            {
                request.PrintPaymentReceiptCode = PrintPaymentReceiptCode.PrintCustomer;
            }
            else if (printMerchantPaymentReceiptCopy)
            {
                request.PrintPaymentReceiptCode = PrintPaymentReceiptCode.PrintMerchant;
            }
            else
            {
                request.PrintPaymentReceiptCode = PrintPaymentReceiptCode.DoNotPrint;
            }

            // Plain tenders always print as Ok payments. EFT tenders map status and type from the
            // payment. Any other tender function leaves PrintTenderStatus and TransactionType at
            // the values the new request starts with.
            if (tenderLine.Payment.TenderType.Function == TenderTypeFunction.Tender)
            {
                request.PrintTenderStatus = PrintTenderStatus.Ok;
                request.TransactionType = TenderTransactionType.Payment;
            }
            else if (tenderLine.Payment.TenderType.Function == TenderTypeFunction.EFT)
            {
                switch (tenderLine.Payment.AuthorizationStatus)
                {
                    // A missing host reply still prints with Ok status. Statuses not listed,
                    // including approved ones, print as Unknown.
                    case AuthorizationStatus.NoHostReply:
                        request.PrintTenderStatus = PrintTenderStatus.Ok;
                        break;
                    case AuthorizationStatus.Error:
                        request.PrintTenderStatus = PrintTenderStatus.Error;
                        break;
                    case AuthorizationStatus.Declined:
                        request.PrintTenderStatus = PrintTenderStatus.Declined;
                        break;
                    default:
                        request.PrintTenderStatus = PrintTenderStatus.Unknown;
                        break;
                }

                switch (tenderLine.Payment.TransactionType)
                {
                    case PaymentTransactionType.Payment:
                        request.TransactionType = TenderTransactionType.Payment;
                        break;
                    case PaymentTransactionType.Refund:
                        request.TransactionType = TenderTransactionType.Refund;
                        break;
                    case PaymentTransactionType.Void:
                        request.TransactionType = TenderTransactionType.Void;
                        break;
                    default:
                        request.TransactionType = TenderTransactionType.Payment;
                        break;
                }
            }

            // VoidFailed and VoidSucceeded both become Voided. Every other AuthorizationStatus is
            // cast by its numeric value, so the two enums must keep matching values.
            request.TenderLine = new Domain.DataModel.Pos.Replication.TenderLine
            {
                Amount = tenderLine.Payment.Amount.Value,
                CurrencyCode = tenderLine.Payment.Amount.Currency.Id,
                ReceiptInfo = tenderLine.Payment.ReceiptInfo,
                StaffId = tenderLine.Payment.StaffId,
                StoreId = tenderLine.Payment.StoreId,
                TerminalId = tenderLine.Payment.TerminalId,
                TransactionId = tenderLine.Payment.TransactionId,
                TenderTypeId = tenderLine.Payment.TenderType.Name,
                EFTMessage = tenderLine.Payment.EFTMessage,
                EFTAuthCode = tenderLine.Payment.AuthenticationCode,
                EFTAuthStatus = tenderLine.Payment.AuthorizationStatus == AuthorizationStatus.VoidFailed ||
                                tenderLine.Payment.AuthorizationStatus == AuthorizationStatus.VoidSucceeded
                                    ? EFTAuthorizationStatus.Voided
                                    : (EFTAuthorizationStatus)tenderLine.Payment.AuthorizationStatus,
                EFTCardName = tenderLine.Payment.CardType,
                EFTCardNumber = tenderLine.Payment.CardNumber,
                EFTCardType = tenderLine.Payment.CardType,
                EFTTransactionId = tenderLine.Payment.EFTTransactionId,
                EFTVerificationMethod = tenderLine.Payment.VerificationMethod
            };

            const string actionName = "PrintTender";
            var data = new
            {
                request
            };

            return PostData<string>(data, actionName);
        }

        /// <summary>
        /// Print settlement
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="terminalId"></param>
        /// <param name="staffId"></param>
        /// <param name="receiptInfo"></param>
        public void PrintSettlement(string storeId, string terminalId, string staffId, Dictionary<string, string> receiptInfo)
        {
            // Email, Id and PrinterName are sent as empty strings. The receipt info dictionary is
            // copied entry by entry into request.ReceiptInfo.
            var request = new PrintSettlementRequest();

            request.Email = string.Empty;
            request.Id = string.Empty;
            request.PrinterName = string.Empty;
            request.PrintMethod = MelriVik.Omni.Domain.DataModel.Pos.Replication.PrintMethod.Normal;
            request.StaffId = staffId;
            request.StoreId = storeId;
            request.TerminalId = terminalId;

            foreach (string key in receiptInfo.Keys)
            {
                request.ReceiptInfo.Add(new ReceiptInfo(key, receiptInfo[key]));
            }

            const string actionName = "PrintSettlement";
            var data = new
            {
                request
            };

            // The string the service returns is discarded.
            PostData<string>(data, actionName);
        }

        #region Private methods

        /// <summary>
        /// Prepares a transaction for TransactionPostPreCalc by changing it in place. Sale lines
        /// with zero quantity that are not voided get voided. Payments with no tender type id get
        /// the store's default Tender type and the terminal's store, terminal and staff ids.
        /// </summary>
        private RetailTransaction FixPostTransaction(RetailTransaction transaction, ITenderTypeRepository tenderTypeRepository)
        {

            foreach (var saleLine in transaction.SaleLines)
            {
                // Lines already voided are skipped, so Void is called at most once per line here.
                if (saleLine.Quantity == 0.0M && !saleLine.Voided)
                {
                    saleLine.Void();
                }
            }


            if (transaction.TenderLines.Any(x => string.IsNullOrEmpty(x.Payment.TenderType.Id)))
            {
                var paymentLineWithEmptyTenderTypeId = transaction.TenderLines.Where(x => string.IsNullOrEmpty(x.Payment.TenderType.Id));
                foreach (var paymentLine in paymentLineWithEmptyTenderTypeId)
                {
                    // The tender type is looked up per payment, using the store of the
                    // transaction's terminal.
                    paymentLine.Payment.TenderType = tenderTypeRepository.GetTenderType(TenderTypeFunction.Tender, false, transaction.Terminal.Store.Id, true);
                    paymentLine.Payment.StoreId = transaction.Terminal.Store.Id;
                    paymentLine.Payment.TerminalId = transaction.Terminal.Id;
                    paymentLine.Payment.StaffId = transaction.Terminal.Staff.Id;
                    // Stamped with the device's local time at the moment of the fix, not the time
                    // of the original payment.
                    paymentLine.Payment.DateTime = DateTime.Now;
                }
            }


            return transaction;
        }


        /// <summary>
        /// Merges a transaction returned by the service with the one sent to it, then lets the
        /// local repository restore its data and recalculates. It changes the returned transaction
        /// in place and returns the same object.
        /// </summary>
        private RetailTransaction RecoverRetailTransaction(RetailTransaction transaction, RetailTransaction oldTransaction,
            ILocalTransactionRepository localTransactionRepository)
        {
            if (oldTransaction != null)
            {
                // The local Id, payment-loss flag, return flag, begin and end times and tender
                // lines replace what the service returned.
                transaction.Id = oldTransaction.Id;
                transaction.CouldHaveLostPaymentData = oldTransaction.CouldHaveLostPaymentData;
                transaction.ReturnNextSaleLine = oldTransaction.ReturnNextSaleLine;

                transaction.BeginDateTime = oldTransaction.BeginDateTime;
                transaction.EndDateTime = oldTransaction.EndDateTime;
                // The service's sale lines win when present. The sent ones are used only when the
                // reply has none.
                if (transaction.SaleLines == null)
                {
                    transaction.SaleLines = oldTransaction.SaleLines;
                }

                transaction.TenderLines = oldTransaction.TenderLines;
            }
            else
            {
                // With no sent transaction, braces around the Id are trimmed, so "{abc}" becomes
                // "abc".
                transaction.Id = transaction.Id.Trim('{', '}');
            }


            // A customer takes precedence over a loyalty contact. When a customer is present, the
            // loyalty contact is not touched.
            if (transaction.Customer != null)
            {
                if (oldTransaction == null)
                {
                    // Without a sent transaction, the full customer is loaded by the id from the
                    // reply. Otherwise the sent transaction's customer is kept, even when that is
                    // null.
                    transaction.Customer = new CustomerRepository().CustomerGetByCustomerId(transaction.Customer.Id);
                }
                else
                {
                    transaction.Customer = oldTransaction?.Customer;
                }
            } else if (transaction.LoyaltyContact != null)
            {
                // The contact is reloaded by card id when there is no sent transaction or when the
                // sent one holds an UnknownMemberContact. Otherwise the sent contact is kept.
                if (oldTransaction == null || oldTransaction.LoyaltyContact is Domain.DataModel.Loyalty.Members.SpecialCase.UnknownMemberContact)
                {
                    transaction.LoyaltyContact = new LoyaltyContacts.LoyaltyContactRepository().ContactGetByCardId(transaction.LoyaltyContact.Id, 100);
                }
                else
                {
                    transaction.LoyaltyContact = oldTransaction?.LoyaltyContact;
                }
            }

            // Local restore runs after the customer and contact are settled, and Calculate runs
            // last so totals reflect the merged state.
            localTransactionRepository.RecoverRetailTransaction(transaction);
            transaction.Calculate();
            return transaction;
        }

        /// <summary>
        /// Recovers the transaction inside the action result in place and returns the same result
        /// object. The inner method's return value is the same transaction, so it can be ignored.
        /// </summary>
        private RetailTransactionActionResult RecoverRetailTransaction(RetailTransactionActionResult transactionActionResult, RetailTransaction oldTransaction,
            ILocalTransactionRepository localTransactionRepository)
        {
            RecoverRetailTransaction(transactionActionResult.Transaction, oldTransaction, localTransactionRepository);
            return transactionActionResult;
        }

        #endregion
    }
}
