/*
 * Declares three interfaces, internal by default: a point holding MAC data and an integer counter,
 * a crypto service working on strings, and a data layer that asynchronously maps an XDocument
 * request to an XDocument response.
 */
using System.Xml.Linq;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
	interface IIxdaraPoint
	{
		string EntryCode { get; set; }
		string MAC { get; set; }
		int MacCounter { get; set; }
		string MacLabel { get; set; }
		int IncrAndReturnCounter();
		string CalculateMacOfCounterReturnBase64String(string counter);
	}

	interface ICryptoService
	{
		string EncryptSymmetric(string keyBase64, string plainText);
		string DecryptSymmetric(string keyBase64, string cipherTextBase64);
		string DecryptAsymmetric(string cipherTextBase64);
		string GenerateKeysAndReturnPublicKey();
		string CalculateSha1Hash(string inputBase64);
		string ConvertBase64StringToHex(string inputBase64);
		string ConvertBase64StringToUtf8(string inputBase64);
	}

	interface IDal
	{
		void ForceDisconnectMainPort();
		System.Threading.Tasks.Task<XDocument> ProcessRequestAsync(XDocument request, bool useSecondaryPort);
		/// <summary>
		/// The encrypted variant receives its crypto service, MAC label and symmetric key on each
		/// call instead of holding them.
		/// </summary>
		System.Threading.Tasks.Task<XDocument> ProcessRequestEncryptedAsync(XDocument request, bool useSecondaryPort,
			ICryptoService cryptoService, string macLabel, string symmetricKey);
	}
}
