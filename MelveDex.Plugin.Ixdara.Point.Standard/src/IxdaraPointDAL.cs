/*
 * Exchanges XML requests and responses with a terminal over TCP, on a main port or a secondary
 * port whose host, port numbers and timeout come from the settings service. ProcessRequestAsync
 * connects the chosen client when needed, writes the request as indented XML without a
 * declaration, reads back one XML element tree, and turns transport failures into EAException
 * codes. ProcessRequestEncryptedAsync wraps the request in an ETRANSACTION envelope with a MAC
 * label and encrypted payload before that exchange, and unwraps the ERESPONSE payload after it.
 * The two TCP clients and the cancellation source are instance fields shared across calls, and
 * ForceDisconnectMainPort acts on the source only while a main request is running.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    internal class IxdaraPointDAL : IDal
    {
        private readonly ISettingsService settings;
        /// <summary>
        /// Null except while a main-port request is running; secondary requests never create, read
        /// or clear it.
        /// </summary>
        public CancellationTokenSource cts;

        /// <summary>
        /// Created by ConnectSecondaryAsync and reused by later secondary requests while it reports
        /// Connected; closed and cleared in the finally block after a main-port response.
        /// </summary>
        private MelveDexTcpClient tcpClientSecondary;
        /// <summary>
        /// Closed after every completed main-port read rather than kept open like the secondary
        /// client.
        /// </summary>
        private MelveDexTcpClient tcpClientMain;

        /// <summary>
        /// Used by WriteRequest: no XML declaration is sent, and the request is tab-indented.
        /// </summary>
        private readonly XmlWriterSettings WRITER_SETTINGS
            = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                IndentChars = "\t",
                Indent = true
            };

        /// <summary>
        /// CloseInput false leaves the network stream open after a read, and Fragment conformance
        /// with Async lets ReadResponseAsync read one element tree from a live stream without
        /// expecting a document end.
        /// </summary>
        private readonly XmlReaderSettings READER_SETTINGS
            = new XmlReaderSettings
            {
                CloseInput = false,
                IgnoreWhitespace = true,
                ConformanceLevel = ConformanceLevel.Fragment,
                Async = true
            };

        public IxdaraPointDAL(ISettingsService settingsService)
        {
            settings = settingsService;
        }

        public void ForceDisconnectMainPort()
        {
            // A no-op when no main request is running, because the source is null then; otherwise
            // the token registration in ProcessRequestAsync closes the main socket.
            cts?.Cancel();
        }

        public async Task<XDocument> ProcessRequestAsync(XDocument request, bool useSecondaryPort)
        {
            // Used for log text and to pick the progress-style logging of secondary responses
            // below.
            var portName = (useSecondaryPort ? "SEC" : "MAIN");
            var disconnectOnExit = false;

            PluginLogger.Log(LoggingLevel.Trace, $"POINT request({portName}): \r\n {request}");
            PluginLogger.Log(LoggingLevel.Info, $"UseSecondaryPort={useSecondaryPort}; DisconnectOnExit={disconnectOnExit}");

            // A new source is created for every main request, and ForceDisconnectMainPort cancels
            // it while the request runs; it is disposed and cleared when the request ends.
            if (!useSecondaryPort)
                cts = new CancellationTokenSource();

            try
            {
                XDocument response;

                if (useSecondaryPort)
                {
                    await ConnectSecondaryAsync();

                    var stream = tcpClientSecondary.GetStream();
                    WriteRequest(request, stream);
                    response = await ReadResponseAsync(stream);
                }
                else
                {
                    await ConnectMainAsync();

                    var stream = tcpClientMain.GetStream();
                    WriteRequest(request, stream);

                    // Register runs the callback at once if the token was already cancelled during
                    // connect or write, so a cancel at any point of a main request closes the
                    // socket; the pending read then fails and that failure goes through the catch
                    // blocks below.
                    using (var reg = cts.Token.Register(() =>
                    {
                        PluginLogger.Log(LoggingLevel.Info, $"Cancel failed to connect, force closing main socket");
                        tcpClientMain?.Close();
                    }))
                    {
                        response = await ReadResponseAsync(stream);
                        tcpClientMain?.Close();
                        disconnectOnExit = true;
                    }
                }
                // Secondary responses log only the RESPONSE_TEXT value under RESPONSE as a
                // progress line, and nothing when any part of that path is missing; main responses
                // log the whole document.
                if (portName.Equals("SEC"))
                {
                    var responseMessage = response?.Element("RESPONSE")?.Element("RESPONSE_TEXT")?.Value;
                    if (responseMessage != null)
                        PluginLogger.Log(LoggingLevel.Trace, "Progress update(" + portName + "): " + responseMessage);
                }
                else
                    PluginLogger.Log(LoggingLevel.Trace, $"POINT response({portName}): \r\n {response}");

                return response;
            }
            catch (SocketException ex)
            {
                PluginLogger.Log(LoggingLevel.Error, "Socket failure(" + portName + ") " + ex.Message);
                throw new EAException(EAException.EAErrorCode.ConnectionFailure, "Could not establish connection with the terminal", ex);
            }
            catch (IOException ex)
            {
                PluginLogger.Log(LoggingLevel.Error, "Network communication failure (" + portName + ") " + ex.Message);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Connection to the terminal was interrupted", ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Connection to the terminal was interrupted", ex);
            }
            catch (EAException ex)
            {
                PluginLogger.Log(LoggingLevel.Error, $"EAException {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.Error, $"DAL exception {ex}");
                throw new EAException(EAException.EAErrorCode.ApiGeneralFailure, "Could not communicate with the terminal", ex);
            }
            finally
            {
                // True only after a main-port response was read, so any still-connected secondary
                // client is closed and cleared, and the next secondary request reconnects.
                if (disconnectOnExit)
                {
                    PluginLogger.Log(LoggingLevel.Debug, $"Disconnecting");
                    if (tcpClientSecondary != null && tcpClientSecondary.Connected)
                    {
                        await tcpClientSecondary.Close();
                        tcpClientSecondary = null;
                    }
                }
                // Only main requests own the source; disposing and clearing it here turns a later
                // ForceDisconnectMainPort into a no-op.
                if (!useSecondaryPort && cts != null)
                {
                    cts.Dispose();
                    cts = null;
                }
            }
        }

        /// <summary>
        /// Exchange failures arrive as EAException from ProcessRequestAsync, and a missing payload
        /// also raises EAException, but decrypted text that is not valid XML throws the parser's
        /// XmlException unwrapped.
        /// </summary>
        public async Task<XDocument> ProcessRequestEncryptedAsync(XDocument request, bool useSecondaryPort, 
                                                            ICryptoService cryptoService, string macLabel, string symmetricKey)
        {
            var portName = (useSecondaryPort ? "SEC" : "MAIN");

            PluginLogger.Log(LoggingLevel.Trace, $"POINT request to encrypt ({portName}): \r\n {request}");
            var encryptedRequest = EncryptAndWrapMessage(cryptoService, macLabel, symmetricKey, request);

            var encryptedResponse = await ProcessRequestAsync(encryptedRequest, useSecondaryPort);
            var response = DecryptAndUnwrapMessage(cryptoService, symmetricKey, encryptedResponse);
            PluginLogger.Log(LoggingLevel.Trace, $"POINT decrypted response ({portName}): \r\n {response}");

            return response;
        }

        #region private encryption/decryption members
        /// <summary>
        /// The request's ToString text, which carries no XML declaration, is encrypted into PAYLOAD
        /// beside the plain MAC_LABEL under one ETRANSACTION root, and that envelope is what goes
        /// on the wire.
        /// </summary>
        private XDocument EncryptAndWrapMessage(ICryptoService cryptoService, string macLabel, string symmetricKey, XDocument requestXml)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("ETRANSACTION");

                writer.WriteElementString("MAC_LABEL", macLabel);
                writer.WriteElementString("PAYLOAD", cryptoService.EncryptSymmetric(symmetricKey, requestXml.ToString()));

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return document;
        }

        /// <summary>
        /// A null response, a missing ERESPONSE or PAYLOAD element, or an empty payload all take
        /// the throw branch.
        /// </summary>
        private XDocument DecryptAndUnwrapMessage(ICryptoService cryptoService, string symmetricKey, XDocument responseXml)
        {
            var decryptedResponse = new XDocument();
            var encryptedResponse = responseXml?.Element("ERESPONSE")?.Element("PAYLOAD")?.Value;
            if (!string.IsNullOrEmpty(encryptedResponse))
            {
                // Decryption yields base64 text, which is turned into a UTF-8 string;
                // char.IsControl then removes tabs, carriage returns and line feeds as well as
                // other control characters before XDocument.Parse.
                var base64Response = cryptoService.DecryptSymmetric(symmetricKey, encryptedResponse);
                // Need to sanitize the response
                decryptedResponse = XDocument.Parse(new string(cryptoService.ConvertBase64StringToUtf8(base64Response).Where(c => !char.IsControl(c)).ToArray()));
            }
            else
                throw new EAException(EAException.EAErrorCode.ApiValidationFailure, "Could not parse the response from the terminal");

            return decryptedResponse;
        }
        #endregion

        private async Task<bool> ConnectSecondaryAsync()
        {
            // Reuses the existing client while it reports Connected; otherwise builds a new one
            // from the current settings.
            if (tcpClientSecondary == null || !tcpClientSecondary.Connected)
            {
                PluginLogger.Log(LoggingLevel.Debug, $"In Ixdara.DAL.ConnectSecondaryAsync");
                var hostIP = settings.GetValueString(SettingType.HostIp);
                var portNumber = settings.GetValueInt(SettingType.SecondaryPortNumber);

                tcpClientSecondary = new MelveDexTcpClient(PluginLogger.GetLogHandle());
                var connect = tcpClientSecondary?.Connect(hostIP, portNumber);
                // The timeout setting is in seconds, so a value of 30 waits 30000 ms. When the
                // delay wins, the client is closed, which ends the connect, and a timeout error is
                // raised.
                var completed = await Task.WhenAny(connect, Task.Delay(settings.GetValueInt(SettingType.SocketTimeout) * 1000));
                // The connect task can finish without a connection, so Connected is checked; both
                // failure branches close the client before throwing.
                if (connect == completed)
                {
                    if ( tcpClientSecondary?.Connected == false) 
                    {
                        PluginLogger.Log(LoggingLevel.Error, $"Could not connect to terminal on secondary port {portNumber}");
                        await tcpClientSecondary.Close();
                        throw new EAException(EAException.EAErrorCode.ConnectionFailure, "Could not establish connection with the terminal");
                    }
                    return true;
                }
                else
                {
                    PluginLogger.Log(LoggingLevel.Error, "Socket connection timed out");
                    await tcpClientSecondary.Close();
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
                }
            }
            else
            {
                return true;
            }
        }

        private async Task<bool> ConnectMainAsync()
        {
            // Same flow as ConnectSecondaryAsync, but with the PortNumber setting and no
            // null-conditional calls on the new client.
            if (tcpClientMain == null || !tcpClientMain.Connected)
            {
                PluginLogger.Log(LoggingLevel.Debug, $"In Ixdara.DAL.ConnectMainAsync");
                var hostIP = settings.GetValueString(SettingType.HostIp);
                var portNumber = settings.GetValueInt(SettingType.PortNumber);
                tcpClientMain = new MelveDexTcpClient(PluginLogger.GetLogHandle());
                var connect = tcpClientMain.Connect(hostIP, portNumber);
                // A timeout setting of 0 gives an already finished delay, so the connect nearly
                // always loses and ConnectionTimeout is raised; a negative setting makes
                // Task.Delay throw ArgumentOutOfRangeException, which ProcessRequestAsync wraps as
                // ApiGeneralFailure.
                var completed = await Task.WhenAny(connect, Task.Delay(settings.GetValueInt(SettingType.SocketTimeout) * 1000));
                if (connect == completed)
                {
                    if (!tcpClientMain.Connected)
                    {
                        PluginLogger.Log(LoggingLevel.Error, $"Could not connect to terminal");
                        await tcpClientMain.Close();
                        throw new EAException(EAException.EAErrorCode.ConnectionFailure, "Could not establish connection with the terminal");
                    }
                    return true;
                }
                else
                {
                    PluginLogger.Log(LoggingLevel.Error, "Socket connection timed out");
                    await tcpClientMain.Close();
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
                }
            }
            else
            {
                return true;
            }
        }

        private void WriteRequest(XDocument request, NetworkStream stream)
        {
            // Disposing the writer flushes the request to the socket, and CloseOutput keeps its
            // default of false, so the stream stays open for reading the response.
            using (var writer = XmlWriter.Create(stream, WRITER_SETTINGS))
                request.WriteTo(writer);
        }
        
        private async Task<XDocument> ReadResponseAsync(NetworkStream readStream)
        {
            // A new reader is made for each response on the live stream; ReadAsync waits for bytes
            // from the terminal rather than for the stream to end.
            var reader = XmlReader.Create(readStream, READER_SETTINGS);

            var response = new XDocument();

            var endOfXML = false;

            using (var writer = response.CreateWriter())
            {
                // Copying stops at the closing tag of the root element, so the method returns
                // without waiting for the terminal to close the connection; only elements,
                // attributes and text are copied, so comments, CDATA and processing instructions
                // are dropped.
                while (!endOfXML && await reader.ReadAsync())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            writer.WriteStartElement(reader.Name);
                            writer.WriteAttributes(reader, false);
                            // A self-closing element produces no EndElement node from the reader,
                            // so it is closed here.
                            if (reader.IsEmptyElement)
                            {
                                writer.WriteEndElement();
                            }
                            break;
                        case XmlNodeType.Text:
                            writer.WriteString(reader.Value);
                            break;     
                        case XmlNodeType.EndElement:
                            writer.WriteEndElement();
                            // Depth 0 marks the root's closing tag: in RESPONSE holding
                            // RESPONSE_TEXT, the RESPONSE_TEXT end is at depth 1 and the RESPONSE
                            // end at depth 0, which stops the loop.
                            if (reader.Depth == 0) endOfXML = true;
                            break;
                    }
                }
            }
            return response;
        }
    }
}
