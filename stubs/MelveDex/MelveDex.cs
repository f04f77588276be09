// Plain stand-in for the payment host's SDK (MelveDex.Domain.*, MelveDex.Core): the interfaces, request and
// response types, enums, exceptions, Logger and MelveDexTcpClient that the plug-ins use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Domain
{
    public enum LoggingLevel
    {
        Trace,
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
    }

    public interface ILogService
    {
        void Log(LoggingLevel level, string message);
    }

    public enum SettingType
    {
        testAspireReceiptTerminal,
        HostIp,
        PortNumber,
        SecondaryPortNumber,
        SocketTimeout,
    }

    public interface ISettingsService
    {
        bool GetValueBool(SettingType setting);
        string GetValueString(SettingType setting);
        int GetValueInt(SettingType setting);
    }

    /// <summary>An error the host shows as it is.</summary>
    public class EngineException : Exception
    {
        public EngineException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}

namespace MelveDex.Domain.EFT
{
    public enum TransactionType
    {
        Undefined,
        Purchase,
        Refund,
        Void,
    }

    public class EFTException : EngineException
    {
        public enum EFTErrorCode
        {
            General,
            StandIn,
            InvalidRequest,
        }

        public EFTException(EFTErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public EFTException(string message, Exception inner) : base(message, inner)
        {
        }

        public EFTErrorCode ErrorCode { get; }
    }

    /// <summary>A request of the host; amounts in major units.</summary>
    public abstract class TransactionRequest
    {
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
        public string TransactionId { get; set; }

        public override string ToString() => $"{GetType().Name} {TransactionId}: {Amount} {CurrencyCode}";
    }

    public class PurchaseRequest : TransactionRequest
    {
    }

    public class RefundRequest : TransactionRequest
    {
    }

    public class VoidRequest : TransactionRequest
    {
    }

    public class TransactionResponse
    {
        public TransactionType TransactionType { get; set; }
        public bool Approved { get; set; }
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; }
        public string TransactionId { get; set; }
        public string AuthorizationCode { get; set; }
        public string MaskedPan { get; set; }
        public bool SignatureRequired { get; set; }
        public bool IsLastTransaction { get; set; }
        public List<ReceiptLine> ReceiptLines { get; set; } = new List<ReceiptLine>();

        public override string ToString() =>
            $"{TransactionType} {(Approved ? "approved" : "not approved")}: {Amount} {CurrencyCode}, transaction {TransactionId}, authorization {AuthorizationCode}, card {MaskedPan}" +
            (IsLastTransaction ? " (last transaction)" : "");
    }

    /// <summary>The payment app's answer to an intent the plug-in started.</summary>
    public class AndroidResponse
    {
        public object Intent { get; set; }
        public int ResultCode { get; set; }
    }

    public interface IEFT
    {
        object GetLastTransaction(string applicationName, string schema);
        object GetPurchaseInitiationService(PurchaseRequest request, string applicationName, string schema);
        object GetRefundInitiationService(RefundRequest request, string applicationName, string schema);
        object GetVoidInitiationService(VoidRequest request, string applicationName, string schema);
        TransactionType GetTransactionType(AndroidResponse androidResponse);
        TransactionResponse ProcessResponse(AndroidResponse response);
    }

    /// <summary>What the payment integration offers, read by the host.</summary>
    public interface IPayFeatureFlag
    {
        bool IsCashbackFromPOS { get; }
        bool IsTipFromPOS { get; }
        bool IsReferencedRefund { get; }
        bool IsStandaloneRefund { get; }
        bool IsReceiptInResponse { get; }
        bool IsVoidHandledAsRefund { get; }
    }

    /// <summary>Marks a payment integration that starts the payment app itself.</summary>
    public interface IPIS
    {
    }
}

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public enum TextSize
    {
        Small,
        Normal,
        Large,
        XL,
    }

    public enum TextWeight
    {
        Normal,
        Bold,
    }

    public class ReceiptLine
    {
        public string Line { get; set; }
        public TextSize TextSize { get; set; } = TextSize.Normal;
        public TextWeight TextWeight { get; set; }
    }

    public delegate void PrintingStatus(string status);

    public interface IPrinterService
    {
        event PrintingStatus PrintingEvent;
    }

    public interface IReceiptPrinting
    {
        Task<bool> PrintAsync(List<ReceiptLine> printBuffer);
    }

    public class EAException : Exception
    {
        public enum EAErrorCode
        {
            ConnectionFailure,
            CommunicationFailure,
            ApiGeneralFailure,
            ApiValidationFailure,
            ConnectionTimeout,
        }

        public EAException(EAErrorCode errorCode, string message, Exception inner = null) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public EAErrorCode ErrorCode { get; }
    }
}

namespace MelveDex.Core
{
    /// <summary>Hands messages to the host's log service, once one is set.</summary>
    public class Logger
    {
        private ILogService logService;

        public void SetLogService(ILogService logService)
        {
            this.logService = logService;
        }

        public void Log(LoggingLevel level, string message)
        {
            logService?.Log(level, message);
        }
    }

    /// <summary>
    /// A TCP client whose Connect completes, connected or not, and logs a failure. Close makes a read
    /// still pending on its stream fail, rather than end as if the peer had closed.
    /// </summary>
    public class MelveDexTcpClient
    {
        private readonly Logger logger;
        private readonly TcpClient client = new TcpClient();
        private ClientStream stream;
        private bool closed;

        public MelveDexTcpClient(Logger logger)
        {
            this.logger = logger;
        }

        public bool Connected => client.Connected;

        public async Task Connect(string host, int port)
        {
            try
            {
                await client.ConnectAsync(host, port);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                logger.Log(LoggingLevel.Error, $"Connect to {host}:{port} failed: {ex.Message}");
            }
        }

        public NetworkStream GetStream()
        {
            return stream ??= new ClientStream(this);
        }

        public Task Close()
        {
            closed = true;
            stream?.Dispose();
            client.Close();
            return Task.CompletedTask;
        }

        private class ClientStream : NetworkStream
        {
            private readonly MelveDexTcpClient owner;

            public ClientStream(MelveDexTcpClient owner) : base(owner.client.Client, false)
            {
                this.owner = owner;
            }

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                var count = await base.ReadAsync(buffer, cancellationToken);
                if (count == 0 && owner.closed)
                {
                    throw new IOException("The connection was closed during the read");
                }
                return count;
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
            }
        }
    }
}
