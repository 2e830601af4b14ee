/*
 * Runs operations end to end through Program.Executa by name. Versao and RetornaURLs answer
 * without a service, so they pass null for the request, URL and certificate. The other tests go
 * through the base class to this test's own server. That server starts empty, so each query or
 * cancellation test first sends the sample lot for it to act on.
 */
using System.Linq;
using example;
using nfsetipos;
using Xunit;

namespace tests
{
    public class TestesJobs : ComServico
    {
        [Fact]
        public void Versao()
        {
            Assert.Equal("4", Program.Executa("Versao", null, null, null));
        }

        [Fact]
        public void RetornaURLs()
        {
            string urls = Program.Executa("RetornaURLs", null, null, null);
            Assert.Contains("producao: https://sispmjp.joaopessoa.pb.gov.br:8443/sispmjp/NfseWSService?wsdl", urls);
            Assert.Contains("homologacao: https://nfsehomolog.joaopessoa.pb.gov.br:8443/sispmjp/NfseWSService?wsdl", urls);
        }

        [Fact]
        public void EnviarLoteRps()
        {
            string resposta = Executa("EnviarLoteRps");
            // On a fresh server, the first lot gets both lot number 1 and protocol 1.
            Assert.Equal("1", Valor(resposta, "NumeroLote"));
            Assert.Equal("1", Valor(resposta, "Protocolo"));
        }

        [Fact]
        public void EnviarLoteRpsSincrono()
        {
            // The asynchronous sample is reused as the synchronous request, because both
            // operations take the same BeltaroEnviarLoteRpsEnvio type.
            string resposta = Executa("EnviarLoteRpsSincrono", Amostra<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps"));
            Assert.Equal("4", Valor(resposta, "Situacao"));
            Assert.Equal("1", Valor(resposta, "Numero"));
            // The values are compared as text, so the answer must carry exactly two decimal
            // places.
            Assert.Equal("900.00", Valor(resposta, "BaseCalculo"));
            Assert.Equal("45.00", Valor(resposta, "ValorIss"));
            Assert.Equal("863.50", Valor(resposta, "ValorLiquidoNfse"));
        }

        [Fact]
        public void ConsultarLoteRps()
        {
            // Without this send, the query finds no lot and answers with code E002, as
            // TestesRegras checks.
            Executa("EnviarLoteRps");
            string resposta = Executa("ConsultarLoteRps");
            Assert.Equal("4", Valor(resposta, "Situacao"));
            Assert.Equal("NFSe1", Elementos(resposta, "InfNfse")[0].Attribute("Id").Value);
            // Single also asserts that the Tomador holds exactly one CodigoPais.
            Assert.Equal("1058", Elementos(resposta, "Tomador")[0].Descendants(N + "CodigoPais").Single().Value);
        }

        [Fact]
        public void ConsultarNfseRps()
        {
            Executa("EnviarLoteRps");
            string resposta = Executa("ConsultarNfseRps");
            // Valor takes the first Numero in document order.
            Assert.Equal("2", Valor(resposta, "Numero"));
            Assert.Equal("Suporte tecnico", Valor(resposta, "Discriminacao"));
        }

        [Fact]
        public void ConsultarNfse()
        {
            Executa("EnviarLoteRps");
            string resposta = Executa("ConsultarNfse");
            Assert.Equal("1", Elementos(resposta, "ListaNfse")[0].Descendants(N + "Numero").First().Value);
        }

        [Fact]
        public void CancelarNfse()
        {
            Executa("EnviarLoteRps");
            string resposta = Executa("CancelarNfse");
            Assert.Equal("Cancelamento1", Elementos(resposta, "InfPedidoCancelamento")[0].Attribute("Id").Value);
            Assert.Single(Elementos(resposta, "Confirmacao")[0].Elements(N + "DataHora"));
        }

        [Fact]
        public void ConsultarLoteRpsDeLoteRecusadoDaUmaMensagemPorErro()
        {
            // The second send repeats the same RPS, so the lot with protocol 2 is refused.
            Executa("EnviarLoteRps");
            Executa("EnviarLoteRps");
            BeltaroConsultarLoteRpsEnvio consulta = Amostra<BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps");
            consulta.ConsultarLoteRpsEnvio.Protocolo = "2";
            string[] mensagens = Elementos(Executa("ConsultarLoteRps", consulta), "Mensagem").Select(m => m.Value).ToArray();
            // A refused lot is expected to give one message per RPS, in RPS order.
            Assert.Equal(new[] { "RPS 1 ja convertido em NFS-e para este prestador", "RPS 2 ja convertido em NFS-e para este prestador" }, mensagens);
        }

        [Fact]
        public void NotaDevolvidaTrazResponsavelRetencao()
        {
            // No request is passed, so this uses the EnviarLoteRpsSincrono sample file rather than
            // the EnviarLoteRps one.
            string resposta = Executa("EnviarLoteRpsSincrono");
            Assert.Equal("2", Valor(resposta, "ResponsavelRetencao"));
        }
    }
}
