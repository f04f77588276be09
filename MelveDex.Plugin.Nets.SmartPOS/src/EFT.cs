/*
 * Connects the app's payment flow to an Android terminal SDK. Purchase, refund and void requests
 * are validated, turned into SDK payloads and returned as intents to launch. The intent that comes
 * back is read by ProcessResponse into a TransactionResponse. The payload of the latest request is
 * kept in a field so the result parser gets the matching original data, so one request should be
 * answered before the next is started. Voids are sent as refunds, the constant flags report which
 * features this terminal path offers, and the initiation and response methods route failures
 * through one logging helper.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.SmartPOS
{
    using EuActivity = EU.Nets.Lab.Smartpos.Sdk.Client.LegacyClient;
    using System;
    using EU.Nets.Lab.Smartpos.Sdk.Payload;

    public class EFT : IEFT, IPayFeatureFlag, IPIS
    {
        private EAManagement eam;
        /// <summary>
        /// Payload of the most recent purchase or refund request, replaced by each initiation
        /// method. ProcessResponse hands it back to the SDK's result extraction, so a reply must
        /// belong to the last request started, or the extractor gets another payload or null.
        /// </summary>
        private ITransactionPayload originalTransactionData;
        /// <summary>
        /// Last successfully extracted purchase or refund result; within this class it is only read
        /// to log it in the void path.
        /// </summary>
        private IResultPayload lastResultPayload;
        /// <summary>
        /// Read from settings on every access, so a change to the setting applies to the next
        /// response without rebuilding this object.
        /// </summary>
        private bool printReceipt { get { return eam.GetSettingsService().GetValueBool(SettingType.testAspireReceiptTerminal); } }

        public bool IsCashbackFromPOS => false;

        public bool IsCashbackOnTerminal => false;

        public bool IsTipFromPOS => false;

        public bool IsTipOnTerminal => false;
        
        public bool IsSurchargeFromPOS => false;

        public bool IsTaxFromPOS => true;

        public bool IsManualEntryFromPOS => false;

        public bool IsMOTOFromPOS => false;

        public bool IsTokenInResponse => false;

        public bool IsTokenEFT => false;

        public bool IsReferencedRefund => false;

        public bool IsStandaloneRefund => true;

        public bool IsVoidAny => false;

        public bool IsProductLevelBlocking => false;

        public bool IsVoucher => false;

        public bool IsReceiptInResponse => true;

        /// <summary>
        /// Matches GetVoidInitiationService, which builds a refund request from the VoidRequest and
        /// launches a refund intent.
        /// </summary>
        public bool IsVoidHandledAsRefund => true;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => false;

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            // ResponseHandler is set up through static calls here rather than held per instance,
            // so this setup happens for each EFT created and before any response is handled.
            ResponseHandler.SetAppContext(eam.AppContext);
            ResponseHandler.SetSignatureRequired(eam.SignatureRequired);
        }

        public object GetLastTransaction(string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetLastTransactionAsync()");
                // Returns the status-query intent without launching it; its reply is parsed by the
                // TRANSACTION_STATUS_RESULT branch of ProcessResponse.
                return EuActivity.StatusIntent(RequestHandler.ConstructGetLastTransactionRequest());
            }
            catch (Exception ex)
            {
                throw HandledException(ex, "GetLastTransactionAsync()");
            }
        }

        public object GetPurchaseInitiationService(PurchaseRequest request, string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetPurchaseInitiationService()");
                PluginLogger.Log(LoggingLevel.Verbose, request.ToString());
                DataValidation.ValidateRequest(request);
                var paymentData = RequestHandler.ConstructPurchaseRequest(request);
                // Stored before the intent is returned so that ProcessResponse can pair the
                // terminal's reply with this payload; a validation failure above throws first and
                // leaves the previous payload in place.
                originalTransactionData = paymentData;
                PluginLogger.Log(LoggingLevel.Verbose, "PaymentData: " + paymentData.ToString());
                return EuActivity.PaymentIntent(paymentData);
            }
            catch (Exception ex)
            {
                throw HandledException(ex, "GetPurchaseInitiationService()");
            }
        }

        public object GetRefundInitiationService(RefundRequest request, string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetRefundInitiationService()");
                PluginLogger.Log(LoggingLevel.Verbose, request.ToString());
                DataValidation.ValidateRequest(request);
                var refundData = RequestHandler.ConstructRefundRequest(request);
                // Same pairing as for purchases, so a refund reply is parsed against this
                // RefundData.
                originalTransactionData = refundData;
                PluginLogger.Log(LoggingLevel.Verbose, "RefundData: " + refundData.ToString());
                return EuActivity.RefundIntent(refundData);
            }
            catch (Exception ex)
            {
                throw HandledException(ex, "GetRefundInitiationService()");
            }
        }

        public object GetVoidInitiationService(VoidRequest request, string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetVoidInitiationService()");
                PluginLogger.Log(LoggingLevel.Verbose, request.ToString());
                DataValidation.ValidateRequest(request);
                // lastResultPayload is null until a result has been extracted; the
                // null-conditional keeps this log call from throwing.
                PluginLogger.Log(LoggingLevel.Verbose, "LastResultPayload: " + lastResultPayload?.ToString());
                PluginLogger.Log(LoggingLevel.Verbose, "Void not supported, performing refund instead.");
                // The void request goes to the refund builder, so the terminal receives a refund
                // intent rather than a reversal.
                var refundData = RequestHandler.ConstructRefundRequest(request);
                originalTransactionData = refundData;
                PluginLogger.Log(LoggingLevel.Verbose, "RefundData: " + refundData.ToString());
                return EuActivity.RefundIntent(refundData);
            }
            catch (Exception ex)
            {
                throw HandledException(ex, "GetVoidInitiationService()");
            }
        }

        public TransactionType GetTransactionType(AndroidResponse androidResponse)
        {
            var intent = (Android.Content.Intent)androidResponse.Intent;

            // Keys are tested in a fixed order, so an intent carrying both a payment and a refund
            // result counts as Purchase; the reversal key maps to Void here although
            // ProcessResponse parses it as a refund.
            if (intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.PAYMENT_RESULT_EXTRA"))
            {
                return TransactionType.Purchase;
            }
            else if (intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.REFUND_RESULT_EXTRA"))
            {
                return TransactionType.Refund;
            }
            else if (intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.REVERSAL_RESULT"))
            {
                return TransactionType.Void;
            }
            else
            {
                return TransactionType.Undefined;
            }
        }

        public TransactionResponse ProcessResponse(AndroidResponse response)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "ProcessResponse()");
                PluginLogger.Log(LoggingLevel.Verbose, response.ToString());
                var intent = (Android.Content.Intent)response.Intent;
                // Starts as an empty response, which is what is returned when the SDK extraction
                // yields null.
                var result = new TransactionResponse();

                if (intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.PAYMENT_RESULT_EXTRA"))
                {
                    // The stored payload is passed only if the last request was a purchase;
                    // otherwise null is passed.
                    var paymentResult = EuActivity.ExtractPaymentResult(intent, response.ResultCode, TryGetOriginalPaymentData());
                    PluginLogger.Log(LoggingLevel.Verbose, "PaymentResult: " + paymentResult?.ToString());
                    if (paymentResult != null)
                    {
                        result = ResponseHandler.ConstructPurchaseResponse(paymentResult, false);
                        lastResultPayload = paymentResult;
                    }
                    if(printReceipt)
                    {
                        // The second argument is false in the purchase and refund branches and
                        // true only for status results.
                        eam.PrintReceipt(paymentResult, false);
                    }
                }
                else if (intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.REFUND_RESULT_EXTRA") || intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.REVERSAL_RESULT"))
                {
                    var refundResult = EuActivity.ExtractRefundResult(intent, response.ResultCode, TryGetOriginalRefundData()); // Handles both refundresult and reversalresult
                    PluginLogger.Log(LoggingLevel.Verbose, "RefundResult: " + refundResult?.ToString());
                    if (refundResult != null)
                    {
                        result = ResponseHandler.ConstructRefundResponse(refundResult, false);
                        lastResultPayload = refundResult;
                    }
                    if (printReceipt)
                    {
                        eam.PrintReceipt(refundResult, false);
                    }
                }
                else if (intent.Extras.ContainsKey("eu.nets.lab.smartpos.sdk.TRANSACTION_STATUS_RESULT"))
                {
                    // Status queries carry no stored payload, so the extractor receives only the
                    // intent and the result code.
                    var statusResult = EuActivity.ExtractStatusResult(intent, response.ResultCode);
                    PluginLogger.Log(LoggingLevel.Verbose, "ITransactionPayload: " + statusResult?.ToString());
                    if (statusResult != null)
                    {
                        result = ResponseHandler.ConstructLastTransactionResponse(statusResult);
                    }
                    if (printReceipt)
                    {
                        // Only a PaymentResult or RefundResult status payload is printed; any
                        // other payload type is skipped.
                        if(statusResult is PaymentResult paymentResult)
                        {
                            eam.PrintReceipt(paymentResult, true);
                        }
                        else if(statusResult is RefundResult refundResult)
                        {
                            eam.PrintReceipt(refundResult, true);
                        }
                    }
                }
                else
                {
                    // Intents with no known result key end here, and the exception then passes
                    // through HandledException in the catch below like any other failure.
                    throw new EFTException(EFTException.EFTErrorCode.StandIn, "Could not parse response.");
                }

                PluginLogger.Log(LoggingLevel.Verbose, result.ToString());
                return result;
            }
            catch (Exception ex)
            {
                throw HandledException(ex, "ProcessResponse()");
            }
        }

        private PaymentData TryGetOriginalPaymentData()
        {
            // Returns null both when no request has been made and when the last one was a refund,
            // so the payment extractor never gets a payload of the wrong type.
            if (originalTransactionData is PaymentData paymentData) // Originaldata is set directly when generating the request
            {
                return paymentData;
            }
            return null;
        }

        private RefundData TryGetOriginalRefundData()
        {
            // Mirror of the purchase case: null unless the last stored payload was RefundData.
            if (originalTransactionData is RefundData refundData) // Originaldata is set directly when generating the request
            {
                return refundData;
            }
            return null;
        }

        /// <summary>
        /// An EngineException is returned as is after logging its message and inner message, so
        /// callers keep its type. Anything else is logged and wrapped in an EFTException whose
        /// message names the method, for example "Exception in ProcessResponse()". Callers throw
        /// the returned object.
        /// </summary>
        private Exception HandledException(Exception e, string logString)
        {
            if (e is EngineException engineException)
            {
                PluginLogger.Log(LoggingLevel.Error, logString + " Error: " + engineException.Message);
                PluginLogger.Log(LoggingLevel.Error, logString + " InnerException: " + engineException.InnerException?.Message);
                return engineException;
            }
            else
            {
                PluginLogger.Log(LoggingLevel.Error, logString + " Error: " + e.Message);
                return new EFTException("Exception in " + logString, e);
            }
        }
    }
}
