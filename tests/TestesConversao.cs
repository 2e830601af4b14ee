/*
 * Checks plugin_joaopessoa's conversion of the suite's types into the nfse_joaopessoa types,
 * without any service call. Each test edits the sample lot, which is fresh for each test, and then
 * converts it. Converte converts the whole lot again on every call, so an edit made between two
 * calls shows in the second result.
 */
using nfsetipos;
using plugins;
using Xunit;

namespace tests
{
    public class TestesConversao : ComServico
    {
        private readonly plugin_joaopessoa plugin = new plugin_joaopessoa();
        private readonly BeltaroEnviarLoteRpsEnvio lote = Amostra<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");

        private nfse_joaopessoa.tcInfDeclaracaoPrestacaoServico Converte(int i)
        {
            return plugin.ConverteEnviarLoteRpsEnvio(lote).LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
        }

        [Fact]
        public void AliquotaArredondadaEmDuasCasas()
        {
            // Four decimal places are expected to come out rounded to two, 2.3456 → 2.35.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.Aliquota = 2.3456m;
            Assert.Equal(2.35m, Converte(0).Servico.Valores.Aliquota);
        }

        [Fact]
        public void CepDoTomadorCompletadoAOitoCaracteres()
        {
            // A 7-character CEP is expected to gain a leading zero, 1310100 → 01310100.
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco.Cep = "1310100";
            Assert.Equal("01310100", Converte(0).Tomador.Endereco.Cep);
        }

        [Fact]
        public void PaisDoServicoVemDoComplementoOuE1058()
        {
            lote.ComplementoServicos[0].Servico.CodigoPais = "1600";
            Assert.Equal("1600", Converte(0).Servico.CodigoPais);
            // The edit touched only the first complement, so the second RPS is expected to fall
            // back to 1058.
            Assert.Equal("1058", Converte(1).Servico.CodigoPais);
        }

        [Fact]
        public void EnderecoDoTomadorSoRecebePaisForaDo1058()
        {
            // With the sample's country unchanged, the tomador address is expected to carry no
            // CodigoPais at all, rather than 1058.
            Assert.Null(Converte(0).Tomador.Endereco.CodigoPais);
            lote.ComplementoServicos[0].Servico.CodigoPais = "1600";
            Assert.Equal("1600", Converte(0).Tomador.Endereco.CodigoPais);
        }

        [Fact]
        public void NumeroDaNotaPerdeOPrefixoEOsZeros()
        {
            BeltaroConsultarNfseEnvio consulta = Amostra<BeltaroConsultarNfseEnvio>("ConsultarNfse");
            // Both the range query and the cancellation are expected to turn the 12-digit number
            // 000100000042 into 42.
            consulta.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "000100000042";
            Assert.Equal("42", plugin.ConverteConsultarNfseEnvio(consulta).Faixa.NumeroNfseInicial);
            BeltaroCancelarNfseEnvio cancelamento = Amostra<BeltaroCancelarNfseEnvio>("CancelarNfse");
            cancelamento.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = "000100000042";
            Assert.Equal("42", plugin.ConverteCancelarNfseEnvio(cancelamento).Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
        }
    }
}
