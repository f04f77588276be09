using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveDex.Domain;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    /// <summary>
    /// The plug-in's start, created by the host: sends request documents to the Point terminal, with the
    /// MAC elements once a MAC label is set, encrypted once a symmetric key is set.
    /// </summary>
    public class IxdaraPoint : IIxdaraPoint
    {
        private readonly IDal dal;
        private readonly ICryptoService cryptoService = new CryptoService();

        public IxdaraPoint(ISettingsService settingsService, ILogService logService)
        {
            PluginLogger.SetLogService(logService);
            dal = new IxdaraPointDAL(settingsService);
        }

        public string EntryCode { get; set; }

        /// <summary>The MAC key, in Base64.</summary>
        public string MAC { get; set; }
        public int MacCounter { get; set; }
        public string MacLabel { get; set; }

        /// <summary>The symmetric key, in Base64, of the encrypted exchange.</summary>
        public string SymmetricKey { get; set; }

        public int IncrAndReturnCounter()
        {
            return ++MacCounter;
        }

        /// <summary>HMAC-SHA256 of the counter's text under the MAC key.</summary>
        public string CalculateMacOfCounterReturnBase64String(string counter)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(Convert.FromBase64String(MAC), Encoding.UTF8.GetBytes(counter)));
        }

        public Task<XDocument> SendAsync(XDocument request, bool useSecondaryPort)
        {
            if (!string.IsNullOrEmpty(MacLabel))
            {
                var counter = IncrAndReturnCounter().ToString();
                request.Root.Add(new XElement(XDocumentElements.MAC_LABEL.ToString(), MacLabel),
                                 new XElement(XDocumentElements.COUNTER.ToString(), counter),
                                 new XElement(XDocumentElements.MAC.ToString(), CalculateMacOfCounterReturnBase64String(counter)));
            }
            return string.IsNullOrEmpty(SymmetricKey)
                ? dal.ProcessRequestAsync(request, useSecondaryPort)
                : dal.ProcessRequestEncryptedAsync(request, useSecondaryPort, cryptoService, MacLabel, SymmetricKey);
        }

        public void CancelMainPort()
        {
            dal.ForceDisconnectMainPort();
        }
    }
}
