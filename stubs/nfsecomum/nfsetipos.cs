// Stand-in for the suite's own model library (namespace nfsetipos): the types and members that
// the plug-in reads and writes, serializable in the ABRASF namespace.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    /// <summary>
    /// Plain data classes with public fields that XmlSerializer maps to elements in the ABRASF
    /// namespace. Classes marked XmlRoot are whole request or response documents, and the rest are
    /// nested elements. A bool named after a value field plus Specified is marked XmlIgnore and
    /// follows the serializer's convention: the value's element is written only when the flag is
    /// true, and the flag is set when that element is read. A choice field is paired with an enum
    /// field named by XmlChoiceIdentifier, which records or picks the element name. Fields carrying
    /// several XmlElement types choose their element name from the runtime type. Arrays marked
    /// XmlElement become repeated elements with no wrapper.
    /// </summary>
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        [XmlElement] public tcComplementoServicos[] ComplementoServicos;
    }

    public class tcComplementoServicos { public tcComplementoServico Servico; }
    public class tcComplementoServico { public string CodigoPais; }
    public class EnviarLoteRpsEnvio { public tcLoteRps LoteRps; }

    public class tcLoteRps
    {
        [XmlAttribute] public string Id, versao;
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore] public ItemChoiceType ItemElementName;
    }

    public enum ItemChoiceType { Cnpj, Cpf }

    public class tcDeclaracaoPrestacaoServico { public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico; }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public object Intermediario, ConstrucaoCivil;
        public sbyte RegimeEspecialTributacao, OptanteSimplesNacional, IncentivoFiscal;
        [XmlIgnore] public bool RegimeEspecialTributacaoSpecified;
    }

    public class tcInfRps
    {
        [XmlAttribute] public string Id;
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
    }

    public class tcIdentificacaoRps
    {
        public string Numero, Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido, ResponsavelRetencao;
        public string ItemListaServico;
        public int CodigoCnae;
        public string CodigoTributacaoMunicipio, Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        public string NumeroProcesso;
        [XmlIgnore] public bool ResponsavelRetencaoSpecified, CodigoCnaeSpecified, MunicipioIncidenciaSpecified;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos, ValorDeducoes, ValorPis, ValorCofins, ValorInss, ValorIr, ValorCsll, OutrasRetencoes,
                       ValorIss, Aliquota, DescontoIncondicionado, DescontoCondicionado;
        [XmlIgnore] public bool ValorDeducoesSpecified, ValorPisSpecified, ValorCofinsSpecified, ValorInssSpecified, ValorIrSpecified,
                                ValorCsllSpecified, OutrasRetencoesSpecified, ValorIssSpecified, AliquotaSpecified,
                                DescontoIncondicionadoSpecified, DescontoCondicionadoSpecified;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcEndereco
    {
        public string Endereco, Numero, Complemento, Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public int CodigoPais;
        public string Cep;
        [XmlIgnore] public bool CodigoMunicipioSpecified;
    }

    public class tcContato { public string Telefone, Email; }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsResposta
    {
        [XmlElement("NumeroLote", typeof(string)), XmlElement("DataRecebimento", typeof(DateTime)), XmlElement("Protocolo", typeof(string)),
         XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno)), XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        [XmlIgnore] public ItemsChoiceType3[] ItemsElementName;
    }

    public enum ItemsChoiceType3 { DataRecebimento, ListaMensagemRetorno, NumeroLote, Protocolo }

    public class ListaMensagemRetorno { [XmlElement] public tcMensagemRetorno[] MensagemRetorno; }
    public class tcMensagemRetorno { public string Codigo, Mensagem, Correcao; }
    public class ListaMensagemRetornoLote { [XmlElement] public tcMensagemRetornoLote[] MensagemRetorno; }

    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo, Mensagem;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsResposta
    {
        public sbyte Situacao;
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno)),
         XmlElement("ListaMensagemRetornoLote", typeof(ListaMensagemRetornoLote))]
        public object Item;
    }

    public class ConsultarLoteRpsRespostaListaNfse { [XmlElement] public tcCompNfse[] CompNfse; }
    public class tcCompNfse { public tcNfse Nfse; }

    public class tcNfse
    {
        [XmlAttribute] public string versao;
        public tcInfNfse InfNfse;
    }

    public class tcInfNfse
    {
        [XmlAttribute] public string Id;
        public string Numero, CodigoVerificacao;
        public DateTime DataEmissao;
        public string NfseSubstituida, OutrasInformacoes;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        public tcEndereco EnderecoPrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlIgnore] public bool ValorCreditoSpecified;
    }

    public class tcValoresNfse
    {
        public decimal BaseCalculo, Aliquota, ValorIss, ValorLiquidoNfse;
        [XmlIgnore] public bool BaseCalculoSpecified, AliquotaSpecified, ValorIssSpecified;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class BeltaroConsultarLoteRpsEnvio { public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio; }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class BeltaroConsultarNfseRpsEnvio { public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio; }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseRpsResposta
    {
        [XmlElement("CompNfse", typeof(tcCompNfse)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class BeltaroConsultarNfseEnvio { public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio; }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public int Pagina;
    }

    public class ConsultarNfseFaixaEnvioFaixa { public string NumeroNfseInicial, NumeroNfseFinal; }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaResposta
    {
        [XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    public class ConsultarNfseFaixaRespostaListaNfse { [XmlElement] public tcCompNfse[] CompNfse; }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class BeltaroCancelarNfseEnvio { public CancelarNfseEnvio CancelarNfseEnvio; }

    public class CancelarNfseEnvio { public tcPedidoCancelamento Pedido; }
    public class tcPedidoCancelamento { public tcInfPedidoCancelamento InfPedidoCancelamento; }

    public class tcInfPedidoCancelamento
    {
        [XmlAttribute] public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
        [XmlIgnore] public bool CodigoCancelamentoSpecified;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseResposta
    {
        [XmlElement("RetCancelamento", typeof(RetCancelamento)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    public class RetCancelamento { [XmlElement] public tcCancelamentoNfse[] NfseCancelamento; }

    public class tcCancelamentoNfse
    {
        [XmlAttribute] public string versao;
        public tcConfirmacaoCancelamento Confirmacao;
    }

    public class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }
}
