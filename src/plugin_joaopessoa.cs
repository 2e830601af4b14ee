/*
 * Translates the program's common NFS-e request and response types (nfsetipos) to and from the
 * types of one municipal web service (nfse_joaopessoa). Each Beltaro* operation follows the same
 * path. A Converte*Envio method copies the common request into service types, and XmlSerializer
 * turns that into text. For sends and cancellations the text is signed when a certificate is
 * supplied, and every request is validated against nfse_joaopessoa.xsd. It is then posted through
 * NfseWSService together with the fixed CABECALHO header. The raw reply is logged, stripped of
 * commas in most operations, deserialized into the service's response type, mapped back by a
 * Converte*Resposta method and serialized again into the ref resposta string. Before each call the
 * process-wide ServicePointManager settings are rewritten, so they also reach any other HTTP
 * traffic in the same process.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using nfsecomum;
using System.Net;
using System.Net.Security;
using nfsetipos;
using System.Xml;

namespace plugins
{
    /// <summary>
    /// The public Converte*Envio and Converte*Resposta methods touch neither the network nor the
    /// configurator, so they can be exercised on their own. Among the converters, only
    /// ConverteEnviarLoteRpsResposta changes instance state, through protocolo.
    /// </summary>
    public class plugin_joaopessoa : IPluginSolucao
    {
        /// <summary>
        /// Handed out through Versao. The longer VERSAO text below is only written into the log
        /// line at the start of each operation.
        /// </summary>
        private const string VERSAONOVA = "4";
        private const string VERSAO = "v4 11/05/2021";
        /// <summary>
        /// Namespace passed to ValidadorXml together with the nfse_joaopessoa.xsd file name. It is
        /// used for every outgoing document, whether signed or not.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Fixed header XML, sent as the first argument of every NfseWSService call in this class.
        /// It declares its own namespace and version values, independent of the versao attributes
        /// inside the request bodies.
        /// </summary>
        private const string CABECALHO = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
        /// <summary>
        /// Protocolo text from the last lot-send receipt converted by this instance.
        /// ConverteEnviarLoteRpsResposta is the only writer in this class, and the value stays in
        /// place between calls.
        /// </summary>
        private string protocolo;

        /// <summary>
        /// Reports the plugin version by overwriting the caller's string with VERSAONOVA; the
        /// incoming value is ignored.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Fills both ref arguments with fixed service addresses: production first, test
        /// environment second. Nothing is read from configuration here.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://sispmjp.joaopessoa.pb.gov.br:8443/sispmjp/NfseWSService?wsdl";
            homologacao = "https://nfsehomolog.joaopessoa.pb.gov.br:8443/sispmjp/NfseWSService?wsdl";
        }

        /// <summary>
        /// Certificate callback with the RemoteCertificateValidationCallback shape. It logs the
        /// server certificate's name and accepts the connection only when the TLS layer reported no
        /// policy errors. The operations below install an inline lambda with the same acceptance
        /// rule, without the logging.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        // ENVIAR LOTE RPS
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Lot send whose reply is a receipt (lot number, receipt date, protocol) or a list of
            // error messages, not issued notes. resposta receives an
            // nfsetipos.EnviarLoteRpsResposta serialized to XML. The lot must come with ListaRps
            // and ComplementoServicos each holding at least QuantidadeRps entries, because the
            // converter indexes both by position.
            Log.WriteLine("plugin_joaopessoa BeltaroEnviarLoteRps " + VERSAO);

            // Conversion comes first, so a missing required node in envio fails here, before
            // anything is serialized or sent.
            nfse_joaopessoa.EnviarLoteRpsEnvio nENV = ConverteEnviarLoteRpsEnvio(envio);

            // The request is serialized in memory. 1024 * 500 = 512,000 bytes is only the stream's
            // initial capacity, and MemoryStream grows beyond it for larger lots. After Seek(0)
            // the whole stream is copied into a byte array of exactly its length.
            Stream mrs = new MemoryStream(1024 * 500);
            var xms = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.EnviarLoteRpsEnvio));
            xms.Serialize(mrs, nENV);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            var buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            // XmlSerializer writes UTF-8 to a stream by default, so UTF8.GetString is the matching
            // decoder for these bytes.
            string xEnv = System.Text.Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xEnv);
            // The text is parsed into an XmlDocument because signing and schema validation work on
            // the DOM, and the signed DOM, not the serializer output, is what gets posted.
            XmlDocument doc_envio = new XmlDocument();
            doc_envio.LoadXml(xEnv);

            if (certificado != null)
            {
                // Each Rps element is signed, located by its Id attribute and with
                // InfDeclaracaoPrestacaoServico as the extra element name. The enclosing LoteRps
                // is signed afterwards. The Rps nodes sit inside LoteRps, so the order of these
                // two calls matters. Without a certificate the lot goes out unsigned.
                AssinadorXml.AssinaXML(certificado, "Rps", "Id", "InfDeclaracaoPrestacaoServico", ref doc_envio);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref doc_envio);
            }

            // xEnv is replaced by the signed DOM's OuterXml, and that text is both logged and
            // posted.
            xEnv = doc_envio.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xEnv);

            // Validation runs on the signed document, so any inserted signature elements are
            // checked against the schema along with the request body.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_joaopessoa.xsd", doc_envio);

            nfse_joaopessoa.NfseWSService wbs = new nfse_joaopessoa.NfseWSService();
            // Appending an empty string makes the value assigned to the proxy non-null even when
            // url is null.
            wbs.Url = url + "";

            // These three assignments change static ServicePointManager state for the whole
            // process, not just this proxy. The certificate callback accepts only connections
            // without SSL policy errors, the Expect: 100-continue handshake is switched off, and
            // TLS 1.2, 1.1 and 1.0 are all enabled. Every Beltaro* operation repeats them before
            // its service call.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            // A certificate, when given, is attached only for URLs starting with lowercase "https".
            // StartsWith here is case-sensitive.
            if (url.StartsWith("https") && certificado != null)
            {
                wbs.ClientCertificates.Add(certificado);
            }
            
            // Optional timeout override: the lot's CpfCnpj is the key under which the configurator
            // is asked for a Timeout complement. TryParse leaves val at 0 for empty or non-numeric
            // text, and only values above zero are applied. For example, "30000" sets Timeout to
            // 30000, while "abc", "0" or "-5" keep the proxy's default.
            string timeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "Timeout").Trim();
            int val = 0;
            Int32.TryParse(timeout, out val);
            if (val > 0)
            {
                Log.WriteLine("Timeout original: " + wbs.Timeout + "; alterado para: " + val);
                wbs.Timeout = val;              
            }

            // The header and the signed body both travel as strings, and the proxy hands back the
            // reply body as a string as well.
            var xRetorno = wbs.RecepcionarLoteRps(CABECALHO, xEnv);

            // This reply is deserialized as received, without the comma stripping that the query
            // operations apply.
            Log.WriteLine("RESPOSTA\r\n" + xRetorno);
            // The reply text is re-encoded as UTF-8 into a fresh stream so XmlSerializer can read
            // it; the earlier stream variable is simply reassigned.
            mrs = new MemoryStream(1024 * 500);
            buffer = System.Text.Encoding.UTF8.GetBytes(xRetorno);
            mrs.Write(buffer, 0, buffer.Length);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);

            // The reply is deserialized into the service's own receipt type and then mapped to the
            // common type. That mapping also records the returned protocol in protocolo.
            var xmlOut = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.EnviarLoteRpsResposta));
            nfse_joaopessoa.EnviarLoteRpsResposta objRetorno = (nfse_joaopessoa.EnviarLoteRpsResposta)xmlOut.Deserialize(mrs);

            nfsetipos.EnviarLoteRpsResposta nRET = ConverteEnviarLoteRpsResposta(objRetorno);

            // Third serialization step: the common response object becomes XML text for resposta,
            // so callers only ever see nfsetipos shapes.
            mrs = new MemoryStream(1024 * 500);
            xms = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.EnviarLoteRpsResposta));
            xms.Serialize(mrs, nRET);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            resposta = System.Text.Encoding.UTF8.GetString(buffer);
        }

        // Envia lote sincrono
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado,
                                              int tentativas, int intervalo, ref string resposta)
        {
            // Synchronous lot send. The reply holds either issued notes or error messages, so it
            // is mapped to the common ConsultarLoteRpsResposta shape rather than
            // EnviarLoteRpsResposta. This is the same shape the lot query returns.
            Log.WriteLine("plugin_joaopessoa BeltaroEnviarLoteRpsSincrono " + VERSAO);

            // The asynchronous send's EnviarLoteRpsEnvio type and converter are reused for the
            // request; only the root element name differs in the text that is sent.
            nfse_joaopessoa.EnviarLoteRpsEnvio nENV = ConverteEnviarLoteRpsEnvio(envio);

            Stream mrs = new MemoryStream(1024 * 500);
            var xms = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.EnviarLoteRpsEnvio));
            xms.Serialize(mrs, nENV);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            var buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            // String replacement renames the root element in both its opening and closing tags,
            // turning the shared type's output into EnviarLoteRpsSincronoEnvio. It would rename
            // any other occurrence of that exact text too. It runs before LoadXml, so signing and
            // validation both see the synchronous root.
            string xEnv = System.Text.Encoding.UTF8.GetString(buffer)
                .Replace("EnviarLoteRpsEnvio", "EnviarLoteRpsSincronoEnvio");
            Log.WriteLine("ENVIO convertido\r\n" + xEnv);
            XmlDocument doc_envio = new XmlDocument();
            doc_envio.LoadXml(xEnv);

            if (certificado != null)
            {
                // Signing mirrors the asynchronous send: the Rps elements first, then the
                // enclosing LoteRps, and nothing is signed without a certificate.
                AssinadorXml.AssinaXML(certificado, "Rps", "Id", "InfDeclaracaoPrestacaoServico", ref doc_envio);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref doc_envio);
            }

            xEnv = doc_envio.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xEnv);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_joaopessoa.xsd", doc_envio);

            nfse_joaopessoa.NfseWSService wbs = new nfse_joaopessoa.NfseWSService();
            wbs.Url = url + "";

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (url.StartsWith("https") && certificado != null)
            {
                wbs.ClientCertificates.Add(certificado);
            }

            // Posted to the synchronous service method with the same fixed header. No configurator
            // timeout lookup happens on this path.
            var xRetorno = wbs.RecepcionarLoteRpsSincrono(CABECALHO, xEnv);

            Log.WriteLine("RESPOSTA\r\n" + xRetorno);
            // Every comma in the reply is removed before deserialization, including any inside
            // message texts; for example <Mensagem>a, b</Mensagem> becomes <Mensagem>a
            // b</Mensagem>. The stripped text, not the original, is also what the converter
            // reparses for per-RPS messages.
            xRetorno = xRetorno.Replace(",", "");
            Log.WriteLine("RESPOSTA alterada \r\n" + xRetorno);
            mrs = new MemoryStream(1024 * 500);
            buffer = System.Text.Encoding.UTF8.GetBytes(xRetorno);
            mrs.Write(buffer, 0, buffer.Length);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);

            var xmlOut = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.EnviarLoteRpsSincronoResposta));
            // Deserialized with the synchronous response type, whose single Item is either a
            // message list or a list of notes.
            nfse_joaopessoa.EnviarLoteRpsSincronoResposta objRetorno = (nfse_joaopessoa.EnviarLoteRpsSincronoResposta)xmlOut.Deserialize(mrs);

            // The converter gets both the typed object and the raw text, because per-RPS lot
            // messages are read straight from the XML rather than from the typed object.
            nfsetipos.ConsultarLoteRpsResposta nRET = ConverteEnviarLoteRpsSincronoResposta(objRetorno, xRetorno);

            mrs = new MemoryStream(1024 * 500);
            // Serialized as the common ConsultarLoteRpsResposta, so callers parse a synchronous
            // result the same way as a lot query result.
            xms = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta));
            xms.Serialize(mrs, nRET);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            resposta = System.Text.Encoding.UTF8.GetString(buffer);
        }

        // Consulta Lote Rps
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Lot query by protocol. The request carries only the provider identification and
            // Protocolo, no signature is applied, and resposta receives a ConsultarLoteRpsResposta
            // whose Situacao comes from the service.
            Log.WriteLine("plugin_joaopessoa BeltaroConsultarLoteRps " + VERSAO);

            nfse_joaopessoa.ConsultarLoteRpsEnvio nENV = ConverteConsultarLoteRpsEnvio(envio);

            Stream mrs = new MemoryStream(1024 * 500);
            var xms = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.ConsultarLoteRpsEnvio));
            xms.Serialize(mrs, nENV);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            var buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);
            string xEnv = System.Text.Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xEnv);
            XmlDocument doc_envio = new XmlDocument();
            doc_envio.LoadXml(xEnv);

            // Validated without signing; this request has no element that this method signs.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_joaopessoa.xsd", doc_envio);

            nfse_joaopessoa.NfseWSService wbs = new nfse_joaopessoa.NfseWSService();
            wbs.Url = url + "";

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (url.StartsWith("https") && certificado != null)
            {
                wbs.ClientCertificates.Add(certificado);
            }

            // Timeout override keyed by the Prestador's CpfCnpj, following the same rule as the
            // lot send: only a positive integer replaces the proxy default.
            string timeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "Timeout").Trim();
            int val = 0;
            Int32.TryParse(timeout, out val);
            if (val > 0)
            {
                Log.WriteLine("Timeout original: " + wbs.Timeout + "; alterado para: " + val);
                wbs.Timeout = val;
            }

            var xRetorno = wbs.ConsultarLoteRps(CABECALHO, xEnv);

            Log.WriteLine("RESPOSTA\r\n" + xRetorno);
            // Commas are stripped as in the synchronous send. The stripped text is reparsed later
            // whenever Situacao is not 4.
            xRetorno = xRetorno.Replace(",", "");
            Log.WriteLine("Resposta alterada1 " + xRetorno);
            mrs = new MemoryStream(1024 * 500);
            buffer = System.Text.Encoding.UTF8.GetBytes(xRetorno);
            mrs.Write(buffer, 0, buffer.Length);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);

            var xmlOut = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.ConsultarLoteRpsResposta));
            nfse_joaopessoa.ConsultarLoteRpsResposta objRetorno = (nfse_joaopessoa.ConsultarLoteRpsResposta)xmlOut.Deserialize(mrs);

            // The raw text goes along because, for every Situacao other than 4, the messages are
            // read from the XML itself rather than from the typed Item.
            nfsetipos.ConsultarLoteRpsResposta nRET = ConverteConsultarLoteRpsResposta(objRetorno, xRetorno);

            mrs = new MemoryStream(1024 * 500);
            xms = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta));
            xms.Serialize(mrs, nRET);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            resposta = System.Text.Encoding.UTF8.GetString(buffer);
        }

        // Consulta Nfse por RPS
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Note query by RPS identification (number, series and type). The request is not
            // signed, and the reply holds either messages or a single note.
            Log.WriteLine("plugin_joaopessoa BeltaroConsultarNfseRps " + VERSAO);

            nfse_joaopessoa.ConsultarNfseRpsEnvio nENV = ConverteConsultarNfseRpsEnvio(envio);

            Stream mrs = new MemoryStream(1024 * 500);
            var xms = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.ConsultarNfseRpsEnvio));
            xms.Serialize(mrs, nENV);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            var buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);
            string xEnv = System.Text.Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xEnv);
            XmlDocument doc_envio = new XmlDocument();
            doc_envio.LoadXml(xEnv);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_joaopessoa.xsd", doc_envio);

            nfse_joaopessoa.NfseWSService wbs = new nfse_joaopessoa.NfseWSService();
            wbs.Url = url + "";

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (url.StartsWith("https") && certificado != null)
            {
                wbs.ClientCertificates.Add(certificado);
            }

            // Timeout override keyed by the Prestador's CpfCnpj, with the same positive-integer
            // rule.
            string timeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "Timeout").Trim();
            int val = 0;
            Int32.TryParse(timeout, out val);
            if (val > 0)
            {
                Log.WriteLine("Timeout original: " + wbs.Timeout + "; alterado para: " + val);
                wbs.Timeout = val;
            }

            var xRetorno = wbs.ConsultarNfsePorRps(CABECALHO, xEnv);

            Log.WriteLine("RESPOSTA\r\n" + xRetorno);
            // Commas are removed here as in the other query operations, before the typed
            // deserialization.
            xRetorno = xRetorno.Replace(",", "");
            Log.WriteLine("Resposta alterada " + xRetorno);
            mrs = new MemoryStream(1024 * 500);
            buffer = System.Text.Encoding.UTF8.GetBytes(xRetorno);
            mrs.Write(buffer, 0, buffer.Length);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);

            var xmlOut = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.ConsultarNfseRpsResposta));
            nfse_joaopessoa.ConsultarNfseRpsResposta objRetorno = (nfse_joaopessoa.ConsultarNfseRpsResposta)xmlOut.Deserialize(mrs);

            // This conversion uses only the typed object and never rereads the raw text.
            nfsetipos.ConsultarNfseRpsResposta nRET = ConverteConsultarNfseRpsResposta(objRetorno);

            mrs = new MemoryStream(1024 * 500);
            xms = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarNfseRpsResposta));
            xms.Serialize(mrs, nRET);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            resposta = System.Text.Encoding.UTF8.GetString(buffer);

            Log.WriteLine("RESPOSTA convertida\r\n" + xRetorno);
        }

        // Consulta Nfse por Número
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Query by a range of note numbers. The common request is mapped to
            // ConsultarNfseFaixaEnvio, whose bounds are rewritten by ConverteConsultarNfseEnvio,
            // and the service's ConsultarNfsePorFaixa method is called.
            Log.WriteLine("plugin_joaopessoa BeltaroConsultarNfse " + VERSAO);

            // var resolves to nfse_joaopessoa.ConsultarNfseFaixaEnvio, the same type the
            // serializer below is built for; the two must match for Serialize to accept the
            // object.
            var nENV = ConverteConsultarNfseEnvio(envio);

            Stream mrs = new MemoryStream(1024 * 500);
            var xms = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.ConsultarNfseFaixaEnvio));
            xms.Serialize(mrs, nENV);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            var buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);
            string xEnv = System.Text.Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xEnv);
            XmlDocument doc_envio = new XmlDocument();
            doc_envio.LoadXml(xEnv);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_joaopessoa.xsd", doc_envio);

            nfse_joaopessoa.NfseWSService wbs = new nfse_joaopessoa.NfseWSService();
            wbs.Url = url + "";

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (url.StartsWith("https") && certificado != null)
            {
                wbs.ClientCertificates.Add(certificado);
            }

            // The timeout key is the Prestador CpfCnpj inside ConsultarNfseFaixaEnvio.
            string timeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, "Timeout").Trim();
            int val = 0;
            Int32.TryParse(timeout, out val);
            if (val > 0)
            {
                Log.WriteLine("Timeout original: " + wbs.Timeout + "; alterado para: " + val);
                wbs.Timeout = val;
            }

            var xRetorno = wbs.ConsultarNfsePorFaixa(CABECALHO, xEnv);

            Log.WriteLine("RESPOSTA\r\n" + xRetorno);
            xRetorno = xRetorno.Replace(",", "");
            Log.WriteLine("Resposta alterada " + xRetorno);
            mrs = new MemoryStream(1024 * 500);
            buffer = System.Text.Encoding.UTF8.GetBytes(xRetorno);
            mrs.Write(buffer, 0, buffer.Length);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);

            var xmlOut = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.ConsultarNfseFaixaResposta));
            nfse_joaopessoa.ConsultarNfseFaixaResposta objRetorno = (nfse_joaopessoa.ConsultarNfseFaixaResposta)xmlOut.Deserialize(mrs);

            // Only the first note of the returned list is converted, so a range that yields
            // several notes comes back with one.
            nfsetipos.ConsultarNfseFaixaResposta nRET = ConverteConsultarNfseResposta(objRetorno);

            mrs = new MemoryStream(1024 * 500);
            xms = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.ConsultarNfseFaixaResposta));
            xms.Serialize(mrs, nRET);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            resposta = System.Text.Encoding.UTF8.GetString(buffer);
            Log.WriteLine("RESPOSTA convertida\r\n" + xRetorno);
        }

        // Cancelar Nfse
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Cancellation. Only the InfPedidoCancelamento element is signed, and the reply is
            // mapped to the common CancelarNfseResposta.
            Log.WriteLine("plugin_joaopessoa BeltaroCancelarNfse " + VERSAO);

            nfse_joaopessoa.CancelarNfseEnvio nENV = ConverteCancelarNfseEnvio(envio);

            Stream mrs = new MemoryStream(1024 * 500);
            var xms = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.CancelarNfseEnvio));
            xms.Serialize(mrs, nENV);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            var buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            string xEnv = System.Text.Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xEnv);
            XmlDocument doc_envio = new XmlDocument();
            doc_envio.LoadXml(xEnv);

            if (certificado != null)
            {
                // xEnv is refreshed from the DOM only inside this branch. Without a certificate,
                // the serializer text from above is sent as it was.
                AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref doc_envio);
                xEnv = doc_envio.OuterXml;
            }
            Log.WriteLine("ENVIO assinado\r\n" + xEnv);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_joaopessoa.xsd", doc_envio);

            nfse_joaopessoa.NfseWSService wbs = new nfse_joaopessoa.NfseWSService();
            wbs.Url = url + "";

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

            if (url.StartsWith("https") && certificado != null)
            {
                wbs.ClientCertificates.Add(certificado);
            }

            // The timeout key is the CpfCnpj inside the request's IdentificacaoNfse, since the
            // cancellation request has no Prestador element.
            string timeout = Funcoes.FunGenericas.BuscaComplementosConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "Timeout").Trim();
            int val = 0;
            Int32.TryParse(timeout, out val);
            if (val > 0)
            {
                Log.WriteLine("Timeout original: " + wbs.Timeout + "; alterado para: " + val);
                wbs.Timeout = val;
            }

            var xRetorno = wbs.CancelarNfse(CABECALHO, xEnv);

            // This reply is not comma-stripped, unlike the query operations.
            Log.WriteLine("RESPOSTA\r\n" + xRetorno);
            mrs = new MemoryStream(1024 * 500);
            buffer = System.Text.Encoding.UTF8.GetBytes(xRetorno);
            mrs.Write(buffer, 0, buffer.Length);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);

            var xmlOut = new System.Xml.Serialization.XmlSerializer(typeof(nfse_joaopessoa.CancelarNfseResposta));
            nfse_joaopessoa.CancelarNfseResposta objRetorno = (nfse_joaopessoa.CancelarNfseResposta)xmlOut.Deserialize(mrs);

            // When the reply carries neither a message list nor a cancellation return, the
            // converted Item stays null.
            nfsetipos.CancelarNfseResposta nRET = ConverteCancelarNfseResposta(objRetorno);

            mrs = new MemoryStream(1024 * 500);
            xms = new System.Xml.Serialization.XmlSerializer(typeof(nfsetipos.CancelarNfseResposta));
            xms.Serialize(mrs, nRET);
            mrs.Seek(0, System.IO.SeekOrigin.Begin);
            buffer = new Byte[mrs.Length];
            mrs.Read(buffer, 0, (int)mrs.Length);

            resposta = System.Text.Encoding.UTF8.GetString(buffer);

            Log.WriteLine("RESPOSTA convertida\r\n" + xRetorno);
        }

        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            return Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
        }



        // CONVERSORES
        public nfse_joaopessoa.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            // Builds the service request from the common one, field by field. ListaRps is sized by
            // QuantidadeRps, not by the source list's length, so the source ListaRps and
            // ComplementoServicos must each have at least that many entries. With QuantidadeRps 2
            // and three source RPS, only the first two are sent.
            nfse_joaopessoa.EnviarLoteRpsEnvio dest = new nfse_joaopessoa.EnviarLoteRpsEnvio();

            dest.LoteRps = new nfse_joaopessoa.tcLoteRps();

            // Lot attributes and identification are copied straight across; only the CPF/CNPJ
            // choice enum is translated between the two type families.
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = orig.EnviarLoteRpsEnvio.LoteRps.versao;
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
            // Any choice other than Cnpj in the source becomes Cpf in the service request.
            dest.LoteRps.CpfCnpj.ItemElementName = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
            dest.LoteRps.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;

            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;

            // Percorre lista RPS
            dest.LoteRps.ListaRps = new nfse_joaopessoa.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            // Each iteration builds one declaration from scratch and keeps dest/orig aliases, so
            // the nested copies below stay short.
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_joaopessoa.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_joaopessoa.tcInfDeclaracaoPrestacaoServico();

                nfse_joaopessoa.tcInfDeclaracaoPrestacaoServico destInfDPS = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDPS = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                destInfDPS.Rps = new nfse_joaopessoa.tcInfRps();
                nfse_joaopessoa.tcInfRps destRps = destInfDPS.Rps;
                nfsetipos.tcInfRps origRps = origInfDPS.Rps;
                destInfDPS.Competencia = origInfDPS.Competencia;
                destInfDPS.Servico = new nfse_joaopessoa.tcDadosServico();
                nfse_joaopessoa.tcDadosServico destDadosServ = destInfDPS.Servico;
                nfsetipos.tcDadosServico origDadosServ = origInfDPS.Servico;

                destRps.Id = origRps.Id;
                destRps.IdentificacaoRps = new nfse_joaopessoa.tcIdentificacaoRps();
                destRps.IdentificacaoRps.Numero = origRps.IdentificacaoRps.Numero;
                destRps.IdentificacaoRps.Serie = origRps.IdentificacaoRps.Serie;
                destRps.IdentificacaoRps.Tipo = origRps.IdentificacaoRps.Tipo;
                destRps.DataEmissao = origRps.DataEmissao;
                destRps.Status = origRps.Status;
                // Substituted-RPS data is never carried over, whatever the source holds; the same
                // goes for Intermediario at the end of the loop.
                destRps.RpsSubstituido = null;
                destInfDPS.RegimeEspecialTributacaoSpecified = origInfDPS.RegimeEspecialTributacaoSpecified;
                destInfDPS.RegimeEspecialTributacao = origInfDPS.RegimeEspecialTributacao;
                destInfDPS.OptanteSimplesNacional = origInfDPS.OptanteSimplesNacional;
                destInfDPS.IncentivoFiscal = origInfDPS.IncentivoFiscal;
                destDadosServ.Valores = new nfse_joaopessoa.tcValoresDeclaracaoServico();
                // l and m alias the destination and source value blocks. Each optional amount
                // travels with its *Specified flag, which XmlSerializer uses to decide whether the
                // element is written at all.
                nfse_joaopessoa.tcValoresDeclaracaoServico l = destDadosServ.Valores;
                nfsetipos.tcValoresDeclaracaoServico m = origDadosServ.Valores;
                l.ValorServicos = m.ValorServicos;
                l.ValorDeducoes = m.ValorDeducoes;
                l.ValorDeducoesSpecified = m.ValorDeducoesSpecified;
                l.ValorPis = m.ValorPis;
                l.ValorPisSpecified = m.ValorPisSpecified;
                l.ValorCofins = m.ValorCofins;
                l.ValorCofinsSpecified = m.ValorCofinsSpecified;
                l.ValorInss = m.ValorInss;
                l.ValorInssSpecified = m.ValorInssSpecified;
                l.ValorIr = m.ValorIr;
                l.ValorIrSpecified = m.ValorIrSpecified;
                l.ValorCsll = m.ValorCsll;
                l.ValorCsllSpecified = m.ValorCsllSpecified;
                l.OutrasRetencoes = m.OutrasRetencoes;
                l.OutrasRetencoesSpecified = m.OutrasRetencoesSpecified;
                l.ValorIss = m.ValorIss;
                l.ValorIssSpecified = m.ValorIssSpecified;
                // The rate is rounded to two decimals by formatting and parsing back: 3.456
                // becomes "3.46" and then 3.46. Both steps use the current culture, so the round
                // trip matches whatever decimal separator it has.
                l.Aliquota = System.Convert.ToDecimal(m.Aliquota.ToString("0.00"));
                l.AliquotaSpecified = m.AliquotaSpecified;
                l.DescontoIncondicionado = m.DescontoIncondicionado;
                l.DescontoIncondicionadoSpecified = m.DescontoIncondicionadoSpecified;
                l.DescontoCondicionado = m.DescontoCondicionado;
                l.DescontoCondicionadoSpecified = m.DescontoCondicionadoSpecified;
                // Service codes, description and municipality are copied unchanged, with their
                // Specified flags where the types have them.
                destDadosServ.IssRetido = origDadosServ.IssRetido;
                destDadosServ.ResponsavelRetencao = origDadosServ.ResponsavelRetencao;
                destDadosServ.ResponsavelRetencaoSpecified = origDadosServ.ResponsavelRetencaoSpecified;
                destDadosServ.ItemListaServico = origDadosServ.ItemListaServico;
                destDadosServ.CodigoCnaeSpecified = origDadosServ.CodigoCnaeSpecified;
                destDadosServ.CodigoCnae = origDadosServ.CodigoCnae;
                destDadosServ.CodigoTributacaoMunicipio = origDadosServ.CodigoTributacaoMunicipio;
                destDadosServ.Discriminacao = origDadosServ.Discriminacao;
                destDadosServ.CodigoMunicipio = origDadosServ.CodigoMunicipio;
                // The country code defaults to "1058" when the service complement carries none, so
                // destDadosServ.CodigoPais is never null after this.
                if (orig.ComplementoServicos[i].Servico.CodigoPais != null)
                    destDadosServ.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
                else
                    destDadosServ.CodigoPais = "1058";
                destDadosServ.ExigibilidadeISS = origDadosServ.ExigibilidadeISS;
                destDadosServ.MunicipioIncidencia = origDadosServ.MunicipioIncidencia;
                destDadosServ.MunicipioIncidenciaSpecified = origDadosServ.MunicipioIncidenciaSpecified;
                destDadosServ.NumeroProcesso = origDadosServ.NumeroProcesso;
                // The provider of each declaration comes from that declaration, not from the
                // lot-level CpfCnpj.
                destInfDPS.Prestador = new nfse_joaopessoa.tcIdentificacaoPrestador();
                destInfDPS.Prestador.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
                destInfDPS.Prestador.CpfCnpj.ItemElementName = origInfDPS.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
                destInfDPS.Prestador.CpfCnpj.Item = origInfDPS.Prestador.CpfCnpj.Item;
                destInfDPS.Prestador.InscricaoMunicipal = origInfDPS.Prestador.InscricaoMunicipal;

                // Tomador is optional. Each nested part (identification, CPF/CNPJ, address,
                // contact) is created only when the source has it, so absent parts stay null and
                // are left out of the XML.
                if (origInfDPS.Tomador != null)
                {
                    destInfDPS.Tomador = new nfse_joaopessoa.tcDadosTomador();
                    nfse_joaopessoa.tcDadosTomador n = destInfDPS.Tomador;
                    nfsetipos.tcDadosTomador o = origInfDPS.Tomador;
                    if (o.IdentificacaoTomador != null)
                    {
                        n.IdentificacaoTomador = new nfse_joaopessoa.tcIdentificacaoTomador();
                        if (o.IdentificacaoTomador.CpfCnpj != null)
                        {
                            n.IdentificacaoTomador.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
                            n.IdentificacaoTomador.CpfCnpj.ItemElementName = o.IdentificacaoTomador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
                            n.IdentificacaoTomador.CpfCnpj.Item = o.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        n.IdentificacaoTomador.InscricaoMunicipal = o.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    n.RazaoSocial = o.RazaoSocial;
                    if (o.Endereco != null)
                    {
                        n.Endereco = new nfse_joaopessoa.tcEndereco();
                        n.Endereco.Endereco = o.Endereco.Endereco;
                        n.Endereco.Numero = o.Endereco.Numero;
                        n.Endereco.Complemento = o.Endereco.Complemento;
                        n.Endereco.Bairro = o.Endereco.Bairro;
                        n.Endereco.CodigoMunicipioSpecified = o.Endereco.CodigoMunicipioSpecified;
                        n.Endereco.CodigoMunicipio = o.Endereco.CodigoMunicipio;
                        n.Endereco.Uf = o.Endereco.Uf;
                        // The tomador address carries a country code only when it differs from
                        // "1058". With the default code, the country appears only in the service
                        // block set above.
                        if (destDadosServ.CodigoPais.Trim() != "1058" && destDadosServ.CodigoPais != null)
                            n.Endereco.CodigoPais = destDadosServ.CodigoPais;
                        // The postal code is left-padded with zeros to eight characters, so
                        // "1234567" becomes "01234567". Values of eight characters or more pass
                        // unchanged, and a non-null Cep is expected whenever an address is
                        // present.
                        n.Endereco.Cep = o.Endereco.Cep.PadLeft(8, '0');
                    }
                    if (o.Contato != null)
                    {
                        n.Contato = new nfse_joaopessoa.tcContato();
                        n.Contato.Telefone = o.Contato.Telefone;
                        n.Contato.Email = o.Contato.Email;
                    }
                }
                destInfDPS.Intermediario = null;
            }

            return dest;
        }

        /// <summary>
        /// Copies the service receipt, whose Items and ItemsElementName arrays run in parallel: for
        /// each index the name says what Items holds there. Lot number, receipt date and protocol
        /// are copied by reference, and a message list is converted into a new common list. Any
        /// other name leaves both slots at their defaults.
        /// </summary>
        private EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_joaopessoa.EnviarLoteRpsResposta orig)
        {
            EnviarLoteRpsResposta dest = new EnviarLoteRpsResposta();
            // Both destination arrays take the length of orig.Items, and the loop reads
            // orig.ItemsElementName at the same indexes.
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new ItemsChoiceType3[orig.Items.Length];

            for (int i = 0; i < orig.Items.Length; i++)
            {
                if (orig.ItemsElementName[i] == nfse_joaopessoa.ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_joaopessoa.ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_joaopessoa.ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                    // The protocol item is cast to string and kept in protocolo as well as in the
                    // result.
                    protocolo = (string)orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_joaopessoa.ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new ListaMensagemRetorno();
                    ConverteListaMensagemRetorno((nfse_joaopessoa.ListaMensagemRetorno)orig.Items[i], (ListaMensagemRetorno)dest.Items[i]);
                }
            }
            return dest;
        }

        /// <summary>
        /// Maps a synchronous reply into the lot-query shape by checking three cases in order:
        /// per-RPS lot messages, a plain message list, or a list of notes. Situacao is set to 3 for
        /// both message cases and to 4 when a note came back. If none match, Situacao keeps its
        /// default and Item stays null.
        /// </summary>
        private ConsultarLoteRpsResposta ConverteEnviarLoteRpsSincronoResposta(nfse_joaopessoa.EnviarLoteRpsSincronoResposta orig, string resp)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();

            // resp is the comma-stripped reply text. It is parsed again because per-RPS messages
            // are read from the DOM by position.
            var doc = new XmlDocument();
            doc.LoadXml(resp);
            // The lookup uses the qualified name with the nfse prefix, so it only matches when the
            // service writes exactly that prefix.
            XmlNodeList listaLote = doc.GetElementsByTagName("nfse:ListaMensagemRetornoLote");
            // Per-RPS messages are taken only when such an element exists and the text also
            // contains an empty self-closed ListaMensagemRetorno with the same prefix. A plain
            // list with content sends control to the next branch instead.
            if (listaLote.Count > 0 && resp.Contains(@"<nfse:ListaMensagemRetorno/>"))
            {
                dest.Situacao = 3;
                dest.Item = new ListaMensagemRetornoLote();
                ConverteListaMensagemRetornoLote(doc, (ListaMensagemRetornoLote)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_joaopessoa.ListaMensagemRetorno))
            {
                // A plain message list is converted from the typed object, not from the DOM.
                dest.Situacao = 3;
                dest.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_joaopessoa.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_joaopessoa.EnviarLoteRpsSincronoRespostaListaNfse))
            {
                // Only the first CompNfse of the reply is converted, into a one-element array
                // marked versao "2.00"; any further notes are not copied.
                dest.Situacao = 4;
                dest.Item = new ConsultarLoteRpsRespostaListaNfse();
                tcCompNfse[] compNfse = new tcCompNfse[1];
                compNfse[0] = new tcCompNfse();
                nfse_joaopessoa.EnviarLoteRpsSincronoRespostaListaNfse listaNfse = (nfse_joaopessoa.EnviarLoteRpsSincronoRespostaListaNfse)orig.Item;
                compNfse[0].Nfse = new tcNfse();
                compNfse[0].Nfse.versao = "2.00";
                compNfse[0].Nfse.InfNfse = new tcInfNfse();
                nfse_joaopessoa.tcInfNfse origInfNfse = listaNfse.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse destInfNfse = compNfse[0].Nfse.InfNfse;
                // ConverteNfse fills destInfNfse in place, and that object is already attached to
                // compNfse, so nothing needs to be copied back.
                ConverteNfse(origInfNfse, destInfNfse);
                ((ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = compNfse;
            }

            return dest;
        }

        // Consulta Lote Rps
        public nfse_joaopessoa.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            // Lot query request: only the provider identification and the caller's Protocolo are
            // copied; the stored protocolo field is not consulted.
            nfse_joaopessoa.ConsultarLoteRpsEnvio dest = new nfse_joaopessoa.ConsultarLoteRpsEnvio();
            dest.Prestador = new nfse_joaopessoa.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;
            return dest;
        }

        /// <summary>
        /// Situacao is copied from the reply. For 4, the first note is converted as in the
        /// synchronous send. For any other value, the messages are read from the raw XML.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_joaopessoa.ConsultarLoteRpsResposta orig, string resp)
        {
            nfsetipos.ConsultarLoteRpsResposta ret = new nfsetipos.ConsultarLoteRpsResposta();
            ret.Situacao = orig.Situacao;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resp);
            if (ret.Situacao == 4)
            {
                ret.Item = new ConsultarLoteRpsRespostaListaNfse();
                tcCompNfse[] compNfse = new tcCompNfse[1];
                compNfse[0] = new tcCompNfse();
                // The cast assumes that a Situacao of 4 arrives with a ListaNfse item.
                nfse_joaopessoa.ConsultarLoteRpsRespostaListaNfse orig2 = (nfse_joaopessoa.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                compNfse[0].Nfse = new tcNfse();
                compNfse[0].Nfse.versao = "2.00";
                compNfse[0].Nfse.InfNfse = new tcInfNfse();
                var origInfNfse = orig2.CompNfse[0].Nfse.InfNfse;
                var destInfNfse = compNfse[0].Nfse.InfNfse;
                ConverteNfse(origInfNfse, destInfNfse);
                ((ConsultarLoteRpsRespostaListaNfse)ret.Item).CompNfse = compNfse;
            }
            else
            {
                ret.Item = new ListaMensagemRetorno();
                // Messages come from the DOM, so every MensagemRetorno anywhere in the reply is
                // collected. With none present, the array has length zero.
                ConverteListaMensagemRetornoXml(doc, (ListaMensagemRetorno)ret.Item);
            }
            return ret;
        }

        // Consulta Nfse por RPS
        public nfse_joaopessoa.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig)
        {
            // RPS query request: provider identification plus the RPS number, series and type, all
            // copied unchanged.
            nfse_joaopessoa.ConsultarNfseRpsEnvio dest = new nfse_joaopessoa.ConsultarNfseRpsEnvio();

            dest.Prestador = new nfse_joaopessoa.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_joaopessoa.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// The two type checks are independent ifs, and at most one can match because Item has a
        /// single runtime type. If Item is neither a message list nor a tcCompNfse, the result's
        /// Item stays null.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_joaopessoa.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta nRET = new nfsetipos.ConsultarNfseRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_joaopessoa.ListaMensagemRetorno))
            {
                nRET.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_joaopessoa.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)nRET.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_joaopessoa.tcCompNfse))
            {
                // The single tcCompNfse is returned directly as Item, not wrapped in a list as the
                // lot and range conversions do.
                var complementoNfse = new nfsetipos.tcCompNfse();
                complementoNfse.Nfse = new tcNfse();
                complementoNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_joaopessoa.tcInfNfse origInfNfse = ((nfse_joaopessoa.tcCompNfse)orig.Item).Nfse.InfNfse; // nfse_joaopessoa.tcInfNfse
                nfsetipos.tcInfNfse destInfNfse = complementoNfse.Nfse.InfNfse; // nfsetipos.tcInfNfse
                ConverteNfse(origInfNfse, destInfNfse);
                nRET.Item = complementoNfse;
            }
            return nRET;
        }

        // Consulta Nfse
        public nfse_joaopessoa.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(BeltaroConsultarNfseEnvio orig)
        {
            // Range query request. Each bound drops its first four characters and is parsed as an
            // int, which also strips leading zeros: "12340000042" becomes "0000042", then 42, then
            // "42". A bound shorter than four characters, a non-numeric remainder or a value above
            // Int32.MaxValue throws.
            nfse_joaopessoa.ConsultarNfseFaixaEnvio dest = new nfse_joaopessoa.ConsultarNfseFaixaEnvio();
            dest.Prestador = new nfse_joaopessoa.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            dest.Faixa = new nfse_joaopessoa.ConsultarNfseFaixaEnvioFaixa();
            dest.Faixa.NumeroNfseInicial = Int32.Parse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Substring(4)).ToString();
            dest.Faixa.NumeroNfseFinal = Int32.Parse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal.Substring(4)).ToString();
            // Pagina is copied as given; only the bounds are rewritten.
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        /// <summary>
        /// Same two-way check as the RPS query conversion, but a note list is wrapped in
        /// ConsultarNfseFaixaRespostaListaNfse with versao "2.00". Only its first note is
        /// converted.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_joaopessoa.ConsultarNfseFaixaResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta nRET = new nfsetipos.ConsultarNfseFaixaResposta();
            if (orig.Item.GetType() == typeof(nfse_joaopessoa.ListaMensagemRetorno))
            {
                nRET.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_joaopessoa.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)nRET.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_joaopessoa.ConsultarNfseFaixaRespostaListaNfse))
            {
                nRET.Item = new ConsultarNfseFaixaRespostaListaNfse();
                tcCompNfse[] compNfse = new tcCompNfse[1];
                compNfse[0] = new tcCompNfse();
                nfse_joaopessoa.ConsultarNfseFaixaRespostaListaNfse listaNfse = (nfse_joaopessoa.ConsultarNfseFaixaRespostaListaNfse)orig.Item;
                compNfse[0].Nfse = new tcNfse();
                compNfse[0].Nfse.versao = "2.00";
                compNfse[0].Nfse.InfNfse = new tcInfNfse();
                nfse_joaopessoa.tcInfNfse origInfNfse = listaNfse.CompNfse[0].Nfse.InfNfse; // nfse_joaopessoa.tcInfNfse
                nfsetipos.tcInfNfse destInfNfse = compNfse[0].Nfse.InfNfse; // nfsetipos.tcInfNfse
                ConverteNfse(origInfNfse, destInfNfse);
                ((ConsultarNfseFaixaRespostaListaNfse)nRET.Item).CompNfse = compNfse;
            }

            return nRET;
        }

        // Cancelar Nfse
        public nfse_joaopessoa.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            // Cancellation request. The note number goes through the same cut-and-parse as the
            // range bounds: the first four characters are dropped and leading zeros vanish, so
            // "12340000042" becomes "42".
            nfse_joaopessoa.CancelarNfseEnvio dest = new nfse_joaopessoa.CancelarNfseEnvio();
            dest.Pedido = new nfse_joaopessoa.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_joaopessoa.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_joaopessoa.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_joaopessoa.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj ? nfse_joaopessoa.ItemChoiceType.Cnpj : nfse_joaopessoa.ItemChoiceType.Cpf;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = Int32.Parse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4)).ToString();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            // The Specified flag is forced to true so XmlSerializer always writes
            // CodigoCancelamento, whatever the source flag said.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;
            return dest;
        }

        /// <summary>
        /// The reply is either a message list or a cancellation return. A return without
        /// NfseCancelamento yields a result with a null Item. Otherwise one tcCancelamentoNfse with
        /// versao "2.00" is built from the confirmation.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_joaopessoa.CancelarNfseResposta orig)
        {
            nfsetipos.CancelarNfseResposta nRET = new nfsetipos.CancelarNfseResposta();
            if (orig.Item.GetType() == typeof(nfse_joaopessoa.ListaMensagemRetorno))
            {
                nRET.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_joaopessoa.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)nRET.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_joaopessoa.tcRetCancelamento))
            {
                var retCancelamento = (nfse_joaopessoa.tcRetCancelamento)orig.Item;
                if (retCancelamento.NfseCancelamento == null) return nRET;
                nfsetipos.RetCancelamento nc = new RetCancelamento();
                nc.NfseCancelamento = new tcCancelamentoNfse[1];
                nc.NfseCancelamento[0] = new tcCancelamentoNfse();
                nc.NfseCancelamento[0].versao = "2.00";
                nfsetipos.tcConfirmacaoCancelamento confcanc = new tcConfirmacaoCancelamento();
                nfse_joaopessoa.tcCancelamentoNfse orig_ccnfse;
                nfse_joaopessoa.tcConfirmacaoCancelamento orig_confcanc;
                orig_ccnfse = retCancelamento.NfseCancelamento;
                // Confirmacao is dereferenced without a check, so every cancellation block
                // reaching this point is expected to carry one.
                orig_confcanc = orig_ccnfse.Confirmacao;
                // The echoed request is copied only when both Pedido and InfPedidoCancelamento are
                // present; the confirmation date is copied in either case.
                if (orig_confcanc.Pedido != null && orig_confcanc.Pedido.InfPedidoCancelamento != null)
                {
                    confcanc.Pedido = new tcPedidoCancelamento();
                    confcanc.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento(); 
                    nfsetipos.tcInfPedidoCancelamento destInfPedC;
                    nfse_joaopessoa.tcInfPedidoCancelamento origInfPedC;
                    destInfPedC = confcanc.Pedido.InfPedidoCancelamento; 
                    origInfPedC = orig_confcanc.Pedido.InfPedidoCancelamento;

                    destInfPedC.Id = origInfPedC.Id;
                    destInfPedC.CodigoCancelamento = origInfPedC.CodigoCancelamento;
                    // Always marked specified, so the code element is written out when the result
                    // is serialized.
                    destInfPedC.CodigoCancelamentoSpecified = true;
                    if (origInfPedC.IdentificacaoNfse != null)
                    {
                        destInfPedC.IdentificacaoNfse = new tcIdentificacaoNfse();
                        if (origInfPedC.IdentificacaoNfse.CpfCnpj != null)
                        {
                            destInfPedC.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
                            destInfPedC.IdentificacaoNfse.CpfCnpj.ItemElementName = ItemChoiceType.Cnpj; // O Webservice de João Pessoa aceita CNPJ do Tomador apenas
                            destInfPedC.IdentificacaoNfse.CpfCnpj.Item = origInfPedC.IdentificacaoNfse.CpfCnpj.Item;
                        }
                        destInfPedC.IdentificacaoNfse.InscricaoMunicipal = origInfPedC.IdentificacaoNfse.InscricaoMunicipal;
                        destInfPedC.IdentificacaoNfse.CodigoMunicipio = origInfPedC.IdentificacaoNfse.CodigoMunicipio;
                        destInfPedC.IdentificacaoNfse.Numero = origInfPedC.IdentificacaoNfse.Numero;
                    }
                }
                confcanc.DataHora = orig_confcanc.DataHora;
                nc.NfseCancelamento[0].Confirmacao = confcanc;
                nRET.Item = nc;
            }
            return nRET;
        }

        /// <summary>
        /// One entry per MensagemRetorno in the document, each with its own Codigo, Mensagem and,
        /// where present, Correcao.
        /// </summary>
        private void ConverteListaMensagemRetornoXml(XmlDocument xml, ListaMensagemRetorno dest)
        {
            // A null document leaves dest untouched, so its MensagemRetorno array keeps whatever
            // it held.
            if (xml == null) return;

            // Elements are matched by local name in any namespace, so both prefixed and unprefixed
            // replies work. MensagemRetorno elements nested in other lists are counted too.
            XmlNodeList mensagens = xml.GetElementsByTagName("MensagemRetorno", "*");
            dest.MensagemRetorno = new tcMensagemRetorno[mensagens.Count];
            for (int i = 0; i < mensagens.Count; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                XmlElement mensagem = (XmlElement)mensagens[i];
                XmlNodeList nodeTags = mensagem.GetElementsByTagName("Codigo", "*");
                // Codigo and Mensagem are required: if either is missing, the [0] lookup returns
                // null and reading InnerText throws. Correcao is optional and copied only when
                // present.
                dest.MensagemRetorno[i].Codigo = nodeTags[0].InnerText;
                XmlNodeList nodeTags1 = mensagem.GetElementsByTagName("Mensagem", "*");
                dest.MensagemRetorno[i].Mensagem = nodeTags1[0].InnerText;
                XmlNodeList nodeTags2 = mensagem.GetElementsByTagName("Correcao", "*");
                if (nodeTags2.Count > 0)
                {
                    dest.MensagemRetorno[i].Correcao = nodeTags2[0].InnerText;
                }

            }
        }

        private void ConverteListaMensagemRetorno(nfse_joaopessoa.ListaMensagemRetorno orig, ListaMensagemRetorno dest)
        {
            // A null or empty source returns early and leaves dest.MensagemRetorno as it was,
            // which is null for the freshly created lists every caller passes.
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0) return;
            dest.MensagemRetorno = new tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }

        }

        /// <summary>
        /// Reads per-RPS lot messages by position. The i-th nfse:IdentificacaoRps in the document
        /// is paired with the i-th nfse:MensagemRetorno. Children 0, 1 and 2 of IdentificacaoRps
        /// are read as Numero, Serie and Tipo. Within MensagemRetorno, the text under the first
        /// child of child 1 becomes Codigo and the one under child 2 becomes Mensagem. A different
        /// prefix or child order shifts or breaks these reads.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(XmlDocument xml, ListaMensagemRetornoLote dest)
        {

            // The array is sized by the number of prefixed MensagemRetorno elements, and the loop
            // asks for the same count again on each pass.
            dest.MensagemRetorno = new tcMensagemRetornoLote[xml.GetElementsByTagName("nfse:MensagemRetorno").Count];
            XmlNodeList nodeTags = null;
            for (int i = 0; i < (xml.GetElementsByTagName("nfse:MensagemRetorno").Count); i++)
            {
                nodeTags = xml.GetElementsByTagName("nfse:IdentificacaoRps");
                dest.MensagemRetorno[i] = new tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = nodeTags[i].ChildNodes[0].InnerText;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = nodeTags[i].ChildNodes[1].InnerText;
                // Tipo must parse as a signed byte (-128 to 127); any other text throws.
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = SByte.Parse(nodeTags[i].ChildNodes[2].InnerText);
                nodeTags = xml.GetElementsByTagName("nfse:MensagemRetorno");
                dest.MensagemRetorno[i].Codigo = nodeTags[i].ChildNodes[1].ChildNodes[0].InnerText;
                dest.MensagemRetorno[i].Mensagem = nodeTags[i].ChildNodes[2].ChildNodes[0].InnerText;
            }



        }

        /// <summary>
        /// Copies one issued note from the service type into the common type, in place.
        /// PrestadorServico must be non-null. The provider address, issuing body and declaration
        /// are copied only when present, and a missing declaration ends the method early.
        /// </summary>
        private void ConverteNfse(nfse_joaopessoa.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero; // string
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao; // string
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            // Substitution and free-text information are always cleared, whatever the service
            // returned.
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            // Convertendo Valores NFSe
            if (nfseOrig.ValoresNfse != null)
            {               
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo; //nfsetipos
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota; // nfsetipos
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;  // nfsetipos
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse; //nfsetipos
            }
            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
            // Convertendo Prestador de Serviço
            if (nfseOrig.PrestadorServico.Endereco != null && nfseOrig.PrestadorServico.Endereco.Endereco != null)
            {
                // The provider address is built only when its street text is present; an address
                // without it leaves EnderecoPrestadorServico null.
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco; // string
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero; // string
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento; // string
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro; // string
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio; // int
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf; // string
                // Country codes arrive as text and must parse as an int; a missing one is Brazil's
                // (1058). A non-numeric value throws.
                nfseDest.EnderecoPrestadorServico.CodigoPais = Int32.Parse(nfseOrig.PrestadorServico.Endereco.CodigoPais ?? "1058"); // string -> Int32
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep; // string
            }
            // Convertendo Orgão Gerador
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio; // int
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf; // string
            }
            // Convertendo Declaração
            if (nfseOrig.DeclaracaoPrestacaoServico == null) return;
            // Past this point a declaration exists. Returning before it leaves
            // DeclaracaoPrestacaoServico and everything below unset.
            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfsetipos.tcInfDeclaracaoPrestacaoServico destInfDPS;
            nfse_joaopessoa.tcInfDeclaracaoPrestacaoServico origInfDPS;
            destInfDPS = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            origInfDPS = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            destInfDPS.Rps = new nfsetipos.tcInfRps();
            destInfDPS.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            // The RPS identification is expected inside every declaration and is copied without a
            // null check.
            destInfDPS.Rps.IdentificacaoRps.Numero = origInfDPS.Rps.IdentificacaoRps.Numero; // int
            destInfDPS.Rps.IdentificacaoRps.Serie = origInfDPS.Rps.IdentificacaoRps.Serie; // string
            destInfDPS.Rps.IdentificacaoRps.Tipo = origInfDPS.Rps.IdentificacaoRps.Tipo; // sbyte
            destInfDPS.Rps.DataEmissao = origInfDPS.Rps.DataEmissao;
            // Status is always set to 1, regardless of what the service reported.
            destInfDPS.Rps.Status = 1; // sbyte
            destInfDPS.Rps.RpsSubstituido = null;
            destInfDPS.Competencia = origInfDPS.Competencia; // DateTime
            if (origInfDPS.Servico != null)
            {
                destInfDPS.Servico = new nfsetipos.tcDadosServico();
                nfse_joaopessoa.tcDadosServico origDadosServ;
                nfsetipos.tcDadosServico destDadosServ;
                origDadosServ = origInfDPS.Servico;
                destDadosServ = destInfDPS.Servico;
                // Values are copied only when the service sent them. Each amount keeps its
                // *Specified flag, as on the send side.
                if (origDadosServ.Valores != null)
                {
                    destInfDPS.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                    nfse_joaopessoa.tcValoresDeclaracaoServico origValorDecServ;
                    nfsetipos.tcValoresDeclaracaoServico destValorDecServ;
                    origValorDecServ = origDadosServ.Valores;
                    destValorDecServ = destDadosServ.Valores;
                    destValorDecServ.ValorServicos = origValorDecServ.ValorServicos; // decimal
                    destValorDecServ.ValorDeducoesSpecified = origValorDecServ.ValorDeducoesSpecified;
                    destValorDecServ.ValorDeducoes = origValorDecServ.ValorDeducoes; // decimal
                    destValorDecServ.ValorPisSpecified = origValorDecServ.ValorPisSpecified;
                    destValorDecServ.ValorPis = origValorDecServ.ValorPis; // decimal
                    destValorDecServ.ValorCofinsSpecified = origValorDecServ.ValorCofinsSpecified;
                    destValorDecServ.ValorCofins = origValorDecServ.ValorCofins; // decimal
                    destValorDecServ.ValorInssSpecified = origValorDecServ.ValorInssSpecified;
                    destValorDecServ.ValorInss = origValorDecServ.ValorInss; // decimal
                    destValorDecServ.ValorIrSpecified = origValorDecServ.ValorIrSpecified;
                    destValorDecServ.ValorIr = origValorDecServ.ValorIr; // decimal
                    destValorDecServ.ValorCsllSpecified = origValorDecServ.ValorCsllSpecified;
                    destValorDecServ.ValorCsll = origValorDecServ.ValorCsll; // decimal
                    destValorDecServ.OutrasRetencoesSpecified = origValorDecServ.OutrasRetencoesSpecified;
                    destValorDecServ.OutrasRetencoes = origValorDecServ.OutrasRetencoes; // decimal
                    destValorDecServ.ValorIssSpecified = origValorDecServ.ValorIssSpecified;
                    destValorDecServ.ValorIss = origValorDecServ.ValorIss; // decimal
                    destValorDecServ.AliquotaSpecified = origValorDecServ.AliquotaSpecified;
                    destValorDecServ.Aliquota = origValorDecServ.Aliquota; // decimal
                    destValorDecServ.DescontoIncondicionadoSpecified = origValorDecServ.DescontoIncondicionadoSpecified;
                    destValorDecServ.DescontoIncondicionado = origValorDecServ.DescontoIncondicionado; // decimal
                    destValorDecServ.DescontoCondicionadoSpecified = origValorDecServ.DescontoCondicionadoSpecified;
                    destValorDecServ.DescontoCondicionado = origValorDecServ.DescontoCondicionado; // decimal
                }
                destDadosServ.IssRetido = origDadosServ.IssRetido; // sbyte
                destDadosServ.ResponsavelRetencaoSpecified = origDadosServ.ResponsavelRetencaoSpecified;
                destDadosServ.ResponsavelRetencao = origDadosServ.ResponsavelRetencao; // sbyte
                destDadosServ.ItemListaServico = origDadosServ.ItemListaServico; // string
                destDadosServ.CodigoCnaeSpecified = origDadosServ.CodigoCnaeSpecified;
                destDadosServ.CodigoCnae = origDadosServ.CodigoCnae; // int
                destDadosServ.CodigoTributacaoMunicipio = origDadosServ.CodigoTributacaoMunicipio; // string
                destDadosServ.Discriminacao = origDadosServ.Discriminacao; // string
                destDadosServ.CodigoMunicipio = origDadosServ.CodigoMunicipio; // int
                destDadosServ.CodigoPais = origDadosServ.CodigoPais; // string
                destDadosServ.ExigibilidadeISS = origDadosServ.ExigibilidadeISS; // sbyte
                destDadosServ.MunicipioIncidenciaSpecified = origDadosServ.MunicipioIncidenciaSpecified;
                destDadosServ.MunicipioIncidencia = origDadosServ.MunicipioIncidencia; // int
                destDadosServ.NumeroProcesso = origDadosServ.NumeroProcesso; // string
            }
            if (origInfDPS.Prestador != null)
            {
                destInfDPS.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                destInfDPS.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The provider's document type is always marked Cnpj, whereas the tomador's below
                // follows the service's choice.
                destInfDPS.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                destInfDPS.Prestador.CpfCnpj.Item = origInfDPS.Prestador.CpfCnpj.Item; // string
                destInfDPS.Prestador.InscricaoMunicipal = origInfDPS.Prestador.InscricaoMunicipal; // string
            }
            if (origInfDPS.Tomador != null)
            {
                // When Tomador is present, its IdentificacaoTomador and CpfCnpj are read without
                // checks; only the address and contact are optional.
                destInfDPS.Tomador = new nfsetipos.tcDadosTomador();
                destInfDPS.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                destInfDPS.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                destInfDPS.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = origInfDPS.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_joaopessoa.ItemChoiceType.Cnpj ?
                                                                                  nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                destInfDPS.Tomador.IdentificacaoTomador.CpfCnpj.Item = origInfDPS.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                destInfDPS.Tomador.IdentificacaoTomador.InscricaoMunicipal = origInfDPS.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                destInfDPS.Tomador.RazaoSocial = origInfDPS.Tomador.RazaoSocial;
                if (origInfDPS.Tomador.Endereco != null)
                {
                    destInfDPS.Tomador.Endereco = new nfsetipos.tcEndereco();
                    destInfDPS.Tomador.Endereco.Endereco = origInfDPS.Tomador.Endereco.Endereco;
                    destInfDPS.Tomador.Endereco.Numero = origInfDPS.Tomador.Endereco.Numero;
                    destInfDPS.Tomador.Endereco.Complemento = origInfDPS.Tomador.Endereco.Complemento;
                    destInfDPS.Tomador.Endereco.Bairro = origInfDPS.Tomador.Endereco.Bairro;
                    destInfDPS.Tomador.Endereco.CodigoMunicipioSpecified = origInfDPS.Tomador.Endereco.CodigoMunicipioSpecified;
                    destInfDPS.Tomador.Endereco.CodigoMunicipio = origInfDPS.Tomador.Endereco.CodigoMunicipio; // int
                    destInfDPS.Tomador.Endereco.Uf = origInfDPS.Tomador.Endereco.Uf; // string
                    // Same parse as the provider address: a null code becomes 1058, and a
                    // non-numeric country code throws.
                    destInfDPS.Tomador.Endereco.CodigoPais = Int32.Parse(origInfDPS.Tomador.Endereco.CodigoPais ?? "1058"); // string -> Int32
                    // Cep is expected to be non-null here; ToString on a string returns the same
                    // text.
                    destInfDPS.Tomador.Endereco.Cep = origInfDPS.Tomador.Endereco.Cep.ToString(); // string
                }
                if (origInfDPS.Tomador.Contato != null)
                {
                    destInfDPS.Tomador.Contato = new nfsetipos.tcContato();
                    destInfDPS.Tomador.Contato.Email = origInfDPS.Tomador.Contato.Email;
                    destInfDPS.Tomador.Contato.Telefone = origInfDPS.Tomador.Contato.Telefone;
                }
            }
            // Intermediary and construction-work data are always null in the result, while the tax
            // regime and flags below are copied.
            destInfDPS.Intermediario = null;
            destInfDPS.ConstrucaoCivil = null;
            destInfDPS.RegimeEspecialTributacaoSpecified = origInfDPS.RegimeEspecialTributacaoSpecified;
            destInfDPS.RegimeEspecialTributacao = origInfDPS.RegimeEspecialTributacao; // sbyte
            destInfDPS.OptanteSimplesNacional = origInfDPS.OptanteSimplesNacional; // sbyte
            destInfDPS.IncentivoFiscal = origInfDPS.IncentivoFiscal; // sbyte						

        }
    }
}
