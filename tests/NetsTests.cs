/*
 * Runs the Nets SmartPOS plugin through EAManagement against a stub payment app. Each request
 * intent the plugin builds is handed to PaymentApp.Handle, and the result intent and code go back
 * into ProcessResponse. Receipt text printed on the terminal is captured by pointing
 * PrinterUtility.Output at a StringWriter, whose tags show the size and weight chosen for each
 * line. The tests cover purchase, refund, void and last-transaction flows, how the result type is
 * read from the intent's extra key, which failure gives which EFTException, and terminal printing.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using EU.Nets.Lab.Smartpos.Sdk.Client;
using EU.Nets.Lab.Smartpos.Sdk.Utility.Printer;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nets.SmartPOS;
using Stubs.Nets;
using Xunit;

public class NetsTests
{
    /// <summary>
    /// Passed by reference to EAManagement. The purchase test changes a value between transactions
    /// and expects the plugin to follow the current one.
    /// </summary>
    private readonly HostSettings settings = new HostSettings();
    private readonly EAManagement management;
    private readonly PaymentApp app = new PaymentApp();
    private readonly StringWriter terminalPrinter = new StringWriter();

    public NetsTests()
    {
        management = new EAManagement(settings, new HostLog(), new Context(), true);
        // Output is static, so it is set again for each test instance; xUnit builds one instance
        // per test.
        PrinterUtility.Output = terminalPrinter;
    }

    private TransactionResponse Run(object request, out Intent result)
    {
        // The initiation services return the request typed as object, so it is cast here; a
        // request of any other type would throw InvalidCastException.
        result = app.Handle((Intent)request, out var resultCode);
        // Pairs the result intent with its code, the shape ProcessResponse reads.
        return management.EFT.ProcessResponse(new AndroidResponse { Intent = result, ResultCode = resultCode });
    }

    [Fact]
    public void PurchaseRefundVoidAndLastTransactionGoThroughThePaymentApp()
    {
        // With the receipt-terminal setting on, the purchase receipt is printed on the terminal
        // and shows up below as text tagged with size 24.
        settings.Values[SettingType.testAspireReceiptTerminal] = "true";
        var eft = management.EFT;

        var purchase = Run(eft.GetPurchaseInitiationService(new PurchaseRequest { Amount = 12.50M, CurrencyCode = "EUR" }, "POS", "pos"), out _);
        Assert.Equal((TransactionType.Purchase, true, 12.50M, true), (purchase.TransactionType, purchase.Approved, purchase.Amount, purchase.SignatureRequired));
        Assert.Contains("[24] EUR 12.50", terminalPrinter.ToString());

        // Turned off here, so the refund and void must leave no REFUND text on the terminal
        // printer, which is checked at the end.
        settings.Values[SettingType.testAspireReceiptTerminal] = "false";
        var refund = Run(eft.GetRefundInitiationService(new RefundRequest { Amount = 3M, CurrencyCode = "EUR" }, "POS", "pos"), out _);
        var voidRequest = eft.GetVoidInitiationService(new VoidRequest { Amount = 2M, CurrencyCode = "EUR" }, "POS", "pos");
        // A void is sent with the refund action. Below, both the voided transaction and its result
        // type come back as Refund, carrying the void's own amount of 2.
        Assert.Equal(LegacyClient.RefundAction, ((Intent)voidRequest).Action);
        var voided = Run(voidRequest, out var voidResult);
        Assert.Equal((TransactionType.Refund, 3M, TransactionType.Refund, 2M), (refund.TransactionType, refund.Amount, voided.TransactionType, voided.Amount));
        Assert.Equal(TransactionType.Refund, eft.GetTransactionType(new AndroidResponse { Intent = voidResult }));

        // The last-transaction query must return the void, the most recent transaction, marked as
        // a last-transaction answer.
        var last = Run(eft.GetLastTransaction("POS", "pos"), out _);
        Assert.Equal((TransactionType.Refund, voided.TransactionId, true), (last.TransactionType, last.TransactionId, last.IsLastTransaction));
        Assert.DoesNotContain("REFUND", terminalPrinter.ToString());
    }

    [Theory]
    [InlineData(LegacyClient.PaymentResultExtra, TransactionType.Purchase)]
    [InlineData(LegacyClient.RefundResultExtra, TransactionType.Refund)]
    [InlineData(LegacyClient.ReversalResultExtra, TransactionType.Void)]
    [InlineData("eu.nets.lab.smartpos.sdk.OTHER", TransactionType.Undefined)]
    public void TheResultTypeFollowsTheIntentsKey(string key, TransactionType type)
    {
        // Only the extra's key decides the type; its value is null here.
        Assert.Equal(type, management.EFT.GetTransactionType(new AndroidResponse { Intent = new Intent("result").PutExtra(key, null) }));
    }

    [Fact]
    public void UnknownResultsAndInvalidRequestsRaiseThePluginsErrorsAndOtherFailuresAreWrapped()
    {
        // An OK result whose intent has no recognised extra cannot be parsed and gives the StandIn
        // code.
        var unknown = Assert.Throws<EFTException>(() => management.EFT.ProcessResponse(new AndroidResponse { Intent = new Intent("result"), ResultCode = LegacyClient.ResultOk }));
        Assert.Equal((EFTException.EFTErrorCode.StandIn, "Could not parse response."), (unknown.ErrorCode, unknown.Message));

        // A zero amount is rejected before any intent is built.
        var invalid = Assert.Throws<EFTException>(() => management.EFT.GetPurchaseInitiationService(new PurchaseRequest { Amount = 0M, CurrencyCode = "EUR" }, "POS", "pos"));
        Assert.Equal(EFTException.EFTErrorCode.InvalidRequest, invalid.ErrorCode);

        // A response with no intent fails inside with a NullReferenceException, which comes out
        // wrapped with a fixed message.
        var wrapped = Assert.Throws<EFTException>(() => management.EFT.ProcessResponse(new AndroidResponse()));
        Assert.Equal("Exception in ProcessResponse()", wrapped.Message);
        Assert.IsType<System.NullReferenceException>(wrapped.InnerException);
    }

    [Fact]
    public async Task TerminalPrintingMapsSizesAndWeightsAndAFailureGivesFalse()
    {
        // One line for each size, plus an empty line and a line with no size, to show the default.
        var lines = new List<ReceiptLine>
        {
            new ReceiptLine { Line = "Large", TextSize = TextSize.Large, TextWeight = TextWeight.Bold },
            new ReceiptLine { Line = "XL", TextSize = TextSize.XL },
            new ReceiptLine { Line = "Small", TextSize = TextSize.Small },
            new ReceiptLine { Line = "" },
            new ReceiptLine { Line = "Normal" },
        };

        Assert.True(await management.PrinterService.PrintAsync(lines));
        // Traced: Large bold gives [40 bold], XL gives [48] and Small gives [18]. The empty line
        // prints with no tag, the unsized line gets the default [24], and a cut ends the job. Line
        // ends are normalised because WriteLine uses the platform newline.
        Assert.Equal("[40 bold] Large\n[48] XL\n[18] Small\n\n[24] Normal\n--- cut ---\n", terminalPrinter.ToString().Replace("\r\n", "\n"));
        // A null list makes printing fail, reported as false instead of an exception.
        Assert.False(await management.PrinterService.PrintAsync(null));
    }
}
