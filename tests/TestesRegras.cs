/*
 * Checks rules beyond the plain paths. These cover signing order, validation before sending,
 * repeated RPS, the codes for empty results, the provider's Timeout setting and https without a
 * certificate. Two tests read what the plug-in wrote to nfse.log in the output folder. The Timeout
 * test writes configurador.xml for the length of one call and deletes it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using example;
using nfsetipos;
using Xunit;

namespace tests
{
    public class TestesRegras : ComServico
    {
        /// <summary>
        /// Shared by every test in the run, so readers take only the last block or the bytes added
        /// since a saved offset.
        /// </summary>
        private static readonly string log = Path.Combine(pasta, "nfse.log");

        [Fact]
        public void LoteAssinadoLevaUmaAssinaturaPorRpsEDepoisADoLote()
        {
            X509Certificate2 certificado = new X509Certificate2(Path.Combine(pasta, "teste.pfx"), "1234");
            string resposta = Executa("EnviarLoteRpsSincrono", Amostra<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps"), certificado);
            Assert.Equal("4", Valor(resposta, "Situacao"));

            string texto = File.ReadAllText(log);
            // LastIndexOf finds the newest signed send, and 16 is the length of the marker
            // including its CRLF, so the text starts at the XML itself.
            texto = texto.Substring(texto.LastIndexOf("ENVIO assinado\r\n") + 16);
            XmlDocument enviado = new XmlDocument { PreserveWhitespace = true };
            // The signed XML is expected on one line. PreserveWhitespace keeps the text as sent,
            // so the digests can match.
            enviado.LoadXml(texto.Substring(0, texto.IndexOf('\n')));
            // In document order, the result holds the signatures inside the two
            // InfDeclaracaoPrestacaoServico elements and then the one under the root.
            XmlElement[] assinaturas = enviado.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "InfDeclaracaoPrestacaoServico", "InfDeclaracaoPrestacaoServico", "EnviarLoteRpsSincronoEnvio" },
                         assinaturas.Select(a => a.ParentNode.LocalName));
            // The lot's signature covers the RPS signatures, so it verifies only when made after them.
            foreach (XmlElement assinatura in assinaturas)
            {
                SignedXml verificador = new SignedXml(enviado);
                verificador.LoadXml(assinatura);
                // With true as the second argument, SignedXml checks only the signature against
                // the certificate's key and skips certificate chain validation.
                Assert.True(verificador.CheckSignature(certificado, true));
            }
        }

        [Fact]
        public void RequisicaoComCampoVazioNaoEEnviada()
        {
            BeltaroEnviarLoteRpsEnvio lote = Amostra<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");
            lote.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal = "";
            // The empty field is expected to be rejected before sending, with a message naming it.
            Assert.Contains("InscricaoMunicipal", Assert.ThrowsAny<Exception>(() => Executa("EnviarLoteRps", lote)).Message);
            // Protocol 1 here proves the rejected request never reached the server.
            Assert.Equal("1", Valor(Executa("EnviarLoteRps"), "Protocolo"));
        }

        [Fact]
        public void RpsJaEmitidoNoEnvioSincronoDaSituacao3NomeandoORps()
        {
            Executa("EnviarLoteRpsSincrono");
            string resposta = Executa("EnviarLoteRpsSincrono");
            Assert.Equal("3", Valor(resposta, "Situacao"));
            XElement mensagem = Elementos(resposta, "ListaMensagemRetornoLote")[0].Element(N + "MensagemRetorno");
            // The children of IdentificacaoRps are Numero, Serie and Tipo, in that order.
            Assert.Equal(new[] { "3", "A", "1" }, mensagem.Element(N + "IdentificacaoRps").Elements().Select(e => e.Value));
            Assert.Equal("RPS 3 ja convertido em NFS-e para este prestador", mensagem.Element(N + "Mensagem").Value);
        }

        [Fact]
        public void ConsultasECancelamentoSemResultadoDaoListaDeMensagens()
        {
            // Against an empty server, each operation answers with its own code.
            Assert.Equal("E002", Valor(Executa("ConsultarLoteRps"), "Codigo"));
            Assert.Equal("E003", Valor(Executa("ConsultarNfseRps"), "Codigo"));
            Assert.Equal("E004", Valor(Executa("ConsultarNfse"), "Codigo"));
            Executa("EnviarLoteRps");
            Executa("CancelarNfse");
            // The first cancellation succeeds, so cancelling the same note again gives E005.
            Assert.Equal("E005", Valor(Executa("CancelarNfse"), "Codigo"));
        }

        // What the plug-in logs while it queries a lot with the provider's Timeout setting.
        private string LogDaConsultaComTimeout(string timeout)
        {
            string configurador = Path.Combine(pasta, "configurador.xml");
            // The Timeout text goes in unquoted, so a blank value and a non-numeric value can be
            // tried.
            File.WriteAllText(configurador, "<Configurador><Prestador CpfCnpj=\"12345678000195\"><Timeout>" + timeout + "</Timeout></Prestador></Configurador>");
            // Appending nothing creates the log if it is missing, so the ReadAllBytes below does
            // not throw.
            File.AppendAllText(log, "");
            // A byte offset, so only what this call writes is decoded afterwards.
            int inicio = File.ReadAllBytes(log).Length;
            try
            {
                Executa("ConsultarLoteRps");
            }
            finally
            {
                // The finally removes the file even when Executa throws, so later tests run
                // without it.
                File.Delete(configurador);
            }
            byte[] bytes = File.ReadAllBytes(log);
            return Encoding.UTF8.GetString(bytes, inicio, bytes.Length - inicio);
        }

        [Fact]
        public void TimeoutDoPrestadorChegaAoProxy()
        {
            // A number is expected to be logged as a change of the timeout. A blank value and a
            // non-numeric value leave no such log line.
            Assert.Contains("; alterado para: 30000", LogDaConsultaComTimeout("30000"));
            Assert.DoesNotContain("Timeout original", LogDaConsultaComTimeout(" "));
            Assert.DoesNotContain("Timeout original", LogDaConsultaComTimeout("abc"));
        }

        [Fact]
        public void SemCertificadoOEnvioHttpsChegaAoServico()
        {
            // Port 0 lets the system choose a free port.
            TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            try
            {
                // The connection is closed at once, so the TLS handshake fails after the request left.
                Task<TcpClient> conexao = ouvinte.AcceptTcpClientAsync();
                // The continuation closes each accepted connection as soon as it arrives.
                conexao.ContinueWith(c => c.Result.Close());
                string https = "https://localhost:" + ((IPEndPoint)ouvinte.LocalEndpoint).Port + "/";
                Exception erro = Record.Exception(() => Program.Executa("ConsultarLoteRps", Amostra<object>("ConsultarLoteRps"), https, null));
                // Whatever error the failed handshake causes, a null certificate must not be its
                // cause.
                Assert.IsNotType<ArgumentNullException>(erro);
                // A completed accept shows that a TCP connection was made, so the request went out
                // on the network.
                Assert.True(conexao.IsCompleted);
            }
            finally
            {
                ouvinte.Stop();
            }
        }
    }
}
