// The city of Joao Pessoa's schema classes (ABRASF model): only the types and members that the
// plug-in uses. Requests serialize in the element order of nfse_joaopessoa.xsd.
using System;
using System.Xml.Serialization;

namespace nfse_joaopessoa
{
    /// <summary>
    /// XmlSerializer writes public fields in declaration order, so the order of fields in each
    /// class below is the element order on the wire; a field holding null is left out.
    /// </summary>
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsEnvio { public tcLoteRps LoteRps; }

    public class tcLoteRps
    {
        /// <summary>
        /// Both are written as attributes of LoteRps and left out while null.
        /// </summary>
        [XmlAttribute] public string Id, versao;
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// A value type with no Specified partner is always written, so 0 goes out as
        /// &lt;QuantidadeRps&gt;0&lt;/QuantidadeRps&gt;.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Serialized as a ListaRps wrapper holding one Rps element per entry.
        /// </summary>
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// The element name comes from ItemElementName: Cpf writes &lt;Cpf&gt;value&lt;/Cpf&gt;,
        /// and Cnpj, the enum's first value, is used when nothing is set. On reading,
        /// ItemElementName records which of the two arrived.
        /// </summary>
        [XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore] public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Member names must equal the element names given to Item, or the serializer cannot be built.
    /// </summary>
    public enum ItemChoiceType { Cnpj, Cpf }

    public class tcDeclaracaoPrestacaoServico { public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico; }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// Serialized as a full xs:dateTime, with both date and time.
        /// </summary>
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        /// <summary>
        /// Left out while null.
        /// </summary>
        public object Intermediario;
        /// <summary>
        /// RegimeEspecialTributacao is written only when RegimeEspecialTributacaoSpecified is true;
        /// the other two are always written, 0 included.
        /// </summary>
        public sbyte RegimeEspecialTributacao, OptanteSimplesNacional, IncentivoFiscal;
        [XmlIgnore] public bool RegimeEspecialTributacaoSpecified;
    }

    public class tcInfRps
    {
        [XmlAttribute] public string Id;
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
        /// <summary>
        /// Always written; RpsSubstituido after it is written only when not null.
        /// </summary>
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
        /// <summary>
        /// IssRetido is always written, and ResponsavelRetencao only with its Specified flag.
        /// </summary>
        public sbyte IssRetido, ResponsavelRetencao;
        public string ItemListaServico;
        public int CodigoCnae;
        public string CodigoTributacaoMunicipio, Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        public string NumeroProcesso;
        /// <summary>
        /// On reading, XmlSerializer sets each flag to whether its element was present.
        /// </summary>
        [XmlIgnore] public bool ResponsavelRetencaoSpecified, CodigoCnaeSpecified, MunicipioIncidenciaSpecified;
    }

    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// ValorServicos has no flag, so it is always written. Each other value goes out only when
        /// its Specified field is true, so setting ValorIss = 12.50 alone sends nothing for it.
        /// </summary>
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
        /// <summary>
        /// Left out unless CodigoMunicipioSpecified is true.
        /// </summary>
        public int CodigoMunicipio;
        public string Uf, CodigoPais, Cep;
        [XmlIgnore] public bool CodigoMunicipioSpecified;
    }

    public class tcContato { public string Telefone, Email; }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsResposta
    {
        /// <summary>
        /// The answer's children are read in document order into Items, with each element's name at
        /// the same index in ItemsElementName. NumeroLote and Protocolo are both strings, so only
        /// that name tells them apart. DataRecebimento arrives as a DateTime.
        /// </summary>
        [XmlElement("NumeroLote", typeof(string)), XmlElement("DataRecebimento", typeof(DateTime)), XmlElement("Protocolo", typeof(string)),
         XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno)), XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        [XmlIgnore] public ItemsChoiceType3[] ItemsElementName;
    }

    /// <summary>
    /// Names must match the element names above; their order here does not matter.
    /// </summary>
    public enum ItemsChoiceType3 { DataRecebimento, ListaMensagemRetorno, NumeroLote, Protocolo }

    /// <summary>
    /// With [XmlElement] on the array, repeated MensagemRetorno children are read with no wrapper
    /// element.
    /// </summary>
    public class ListaMensagemRetorno { [XmlElement] public tcMensagemRetorno[] MensagemRetorno; }
    public class tcMensagemRetorno { public string Codigo, Mensagem, Correcao; }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsSincronoResposta
    {
        /// <summary>
        /// The two choices have different types, so the runtime type of Item shows which one the
        /// answer carried; elements not mapped here are skipped on reading.
        /// </summary>
        [XmlElement("ListaNfse", typeof(EnviarLoteRpsSincronoRespostaListaNfse)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    public class EnviarLoteRpsSincronoRespostaListaNfse { [XmlElement] public tcCompNfse[] CompNfse; }
    public class tcCompNfse { public tcNfse Nfse; }
    public class tcNfse { public tcInfNfse InfNfse; }

    public class tcInfNfse
    {
        [XmlAttribute] public string Id;
        public string Numero, CodigoVerificacao;
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        /// <summary>
        /// Left out unless ValorCreditoSpecified is true; on reading, the flag shows whether the
        /// element was present.
        /// </summary>
        public decimal ValorCredito;
        public tcDadosPrestador PrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlIgnore] public bool ValorCreditoSpecified;
    }

    public class tcValoresNfse
    {
        /// <summary>
        /// ValorLiquidoNfse has no flag, so a missing element reads as 0.
        /// </summary>
        public decimal BaseCalculo, Aliquota, ValorIss, ValorLiquidoNfse;
        [XmlIgnore] public bool BaseCalculoSpecified, AliquotaSpecified, ValorIssSpecified;
    }

    public class tcDadosPrestador { public tcEndereco Endereco; }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// Read as 0 when the element is absent.
        /// </summary>
        public sbyte Situacao;
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    public class ConsultarLoteRpsRespostaListaNfse { [XmlElement] public tcCompNfse[] CompNfse; }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseRpsResposta
    {
        /// <summary>
        /// Here the note's CompNfse comes directly, without a ListaNfse wrapper.
        /// </summary>
        [XmlElement("CompNfse", typeof(tcCompNfse)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        /// <summary>
        /// Always written, 0 included.
        /// </summary>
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
    public class CancelarNfseEnvio { public tcPedidoCancelamento Pedido; }

    public class tcPedidoCancelamento { public tcInfPedidoCancelamento InfPedidoCancelamento; }

    public class tcInfPedidoCancelamento
    {
        [XmlAttribute] public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        /// <summary>
        /// Written only when CodigoCancelamentoSpecified is true.
        /// </summary>
        public sbyte CodigoCancelamento;
        [XmlIgnore] public bool CodigoCancelamentoSpecified;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Always written, even when 0.
        /// </summary>
        public int CodigoMunicipio;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseResposta
    {
        [XmlElement("RetCancelamento", typeof(tcRetCancelamento)), XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    public class tcRetCancelamento { public tcCancelamentoNfse NfseCancelamento; }
    public class tcCancelamentoNfse { public tcConfirmacaoCancelamento Confirmacao; }

    public class tcConfirmacaoCancelamento
    {
        /// <summary>
        /// The confirmation echoes a cancellation request, read with the same classes that
        /// CancelarNfseEnvio uses.
        /// </summary>
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }
}
