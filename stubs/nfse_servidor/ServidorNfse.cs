// Stand-in for the city of Joao Pessoa's NFS-e web service: a small SOAP 1.1 server on loopback.
// It keeps lots and notes in memory and computes every answer from the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace nfse_servidor
{
    public class ServidorNfse
    {
        private static readonly XNamespace N = "http://www.abrasf.org.br/nfse.xsd";
        private static readonly XNamespace WS = "http://nfse.abrasf.org.br";
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly Dictionary<string, string> respostas = new Dictionary<string, string>
        {
            { "RecepcionarLoteRps", "EnviarLoteRpsResposta" }, { "RecepcionarLoteRpsSincrono", "EnviarLoteRpsSincronoResposta" },
            { "ConsultarLoteRps", "ConsultarLoteRpsResposta" }, { "ConsultarNfsePorRps", "ConsultarNfseRpsResposta" },
            { "ConsultarNfsePorFaixa", "ConsultarNfseFaixaResposta" }, { "CancelarNfse", "CancelarNfseResposta" }
        };

        private class Lote
        {
            public string Prestador, NumeroLote, DataRecebimento, Protocolo;
            public List<XElement> Notas = new List<XElement>(), Erros = new List<XElement>();
        }

        private class Nota
        {
            public string Prestador, Rps;
            public int Numero;
            public XElement CompNfse;
            public bool Cancelada;
        }

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly List<Lote> lotes = new List<Lote>();
        private readonly List<Nota> notas = new List<Nota>();

        public ServidorNfse(string prefixo)
        {
            ouvinte.Prefixes.Add(prefixo);
        }

        public static void Main(string[] args)
        {
            string prefixo = args.Length > 0 ? args[0] : "http://localhost:8089/";
            new ServidorNfse(prefixo).Inicia();
            Console.WriteLine("Servico NFS-e de Joao Pessoa (substituto) ouvindo em " + prefixo);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia()
        {
            ouvinte.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            ouvinte.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = ouvinte.GetContext(); }
                catch (Exception) { return; }
                XElement corpo;
                try
                {
                    XElement operacao = XElement.Parse(new StreamReader(contexto.Request.InputStream).ReadToEnd()).Descendants(SOAP + "Body").Elements().First();
                    string op = operacao.Name.LocalName;
                    if (!respostas.ContainsKey(op)) throw new Exception("Operacao desconhecida: " + op);
                    string dados = operacao.Elements().First(e => e.Name.LocalName == "nfseDadosMsg").Value;
                    XElement resposta = new XElement(N + respostas[op], new XAttribute(XNamespace.Xmlns + "nfse", N),
                        AssinaturasValidas(dados) ? Responde(op, XElement.Parse(dados)) : Mensagem("E001", "Assinatura invalida"));
                    corpo = new XElement(WS + op + "Response", new XElement(WS + "outputXML",
                        resposta.ToString(SaveOptions.DisableFormatting).Replace(" />", "/>")));
                }
                catch (Exception e)
                {
                    contexto.Response.StatusCode = 500;
                    corpo = new XElement(SOAP + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
                }
                XElement envelope = new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP), new XElement(SOAP + "Body", corpo));
                byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.KeepAlive = false;
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        // Every Signature must verify against the certificate in its own KeyInfo.
        private static bool AssinaturasValidas(string dados)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(dados);
            foreach (XmlElement assinatura in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                SignedXml verificador = new SignedXml(doc);
                verificador.LoadXml(assinatura);
                if (!verificador.CheckSignature()) return false;
            }
            return true;
        }

        private object Responde(string op, XElement req)
        {
            string prestador = Documento(req.Descendants(N + "CpfCnpj").First());
            switch (op)
            {
                case "RecepcionarLoteRps":
                    return Cabecalho(Recebe(req, prestador));
                case "RecepcionarLoteRpsSincrono":
                    Lote lote = Recebe(req, prestador);
                    return new object[] { Cabecalho(lote), lote.Erros.Count == 0 ? E("ListaNfse", lote.Notas) :
                        (object)new[] { E("ListaMensagemRetornoLote", lote.Erros), E("ListaMensagemRetorno") } };
                case "ConsultarLoteRps":
                    lote = lotes.FirstOrDefault(l => l.Protocolo == (string)req.Element(N + "Protocolo") && l.Prestador == prestador);
                    if (lote == null) return Mensagem("E002", "Protocolo nao encontrado para o prestador");
                    return lote.Erros.Count == 0 ? new[] { E("Situacao", 4), E("ListaNfse", lote.Notas) } :
                                                   new[] { E("Situacao", 3), E("ListaMensagemRetornoLote", lote.Erros) };
                case "ConsultarNfsePorRps":
                    Nota nota = notas.FirstOrDefault(n => n.Prestador == prestador && n.Rps == Chave(req.Element(N + "IdentificacaoRps")));
                    return nota != null ? nota.CompNfse : Mensagem("E003", "Nenhuma NFS-e emitida para o RPS");
                case "ConsultarNfsePorFaixa":
                    XElement faixa = req.Element(N + "Faixa");
                    List<XElement> lista = notas.Where(n => n.Prestador == prestador && n.Numero >= (int)faixa.Element(N + "NumeroNfseInicial")
                                                            && n.Numero <= (int)faixa.Element(N + "NumeroNfseFinal")).Select(n => n.CompNfse).ToList();
                    return lista.Count > 0 ? E("ListaNfse", lista) : Mensagem("E004", "Nenhuma NFS-e na faixa informada");
                default: // CancelarNfse
                    XElement pedido = req.Element(N + "Pedido");
                    nota = notas.FirstOrDefault(n => n.Prestador == prestador && n.Numero == (int)pedido.Descendants(N + "Numero").First());
                    if (nota == null || nota.Cancelada) return Mensagem("E005", "NFS-e inexistente ou ja cancelada");
                    nota.Cancelada = true;
                    return E("RetCancelamento", E("NfseCancelamento", E("Confirmacao", Copia(pedido), E("DataHora", Agora()))));
            }
        }

        private static object[] Cabecalho(Lote lote)
        {
            return new[] { E("NumeroLote", lote.NumeroLote), E("DataRecebimento", lote.DataRecebimento), E("Protocolo", lote.Protocolo) };
        }

        // The lot gets the next protocol and is processed at once: an RPS already issued for the
        // provider fails the whole lot, else every RPS becomes a note.
        private Lote Recebe(XElement req, string prestador)
        {
            XElement loteRps = req.Element(N + "LoteRps");
            Lote lote = new Lote { Prestador = prestador, NumeroLote = (string)loteRps.Element(N + "NumeroLote"),
                                   DataRecebimento = Agora(), Protocolo = (lotes.Count + 1).ToString() };
            List<XElement> declaracoes = loteRps.Descendants(N + "InfDeclaracaoPrestacaoServico").ToList();
            foreach (XElement declaracao in declaracoes)
            {
                XElement id = declaracao.Element(N + "Rps").Element(N + "IdentificacaoRps");
                if (notas.Any(n => n.Prestador == prestador && n.Rps == Chave(id)))
                    lote.Erros.Add(E("MensagemRetorno", Copia(id), E("Codigo", "E010"),
                                     E("Mensagem", "RPS " + (string)id.Element(N + "Numero") + " ja convertido em NFS-e para este prestador")));
            }
            if (lote.Erros.Count == 0)
                lote.Notas = declaracoes.Select(d => Emite(prestador, d)).ToList();
            lotes.Add(lote);
            return lote;
        }

        private XElement Emite(string prestador, XElement declaracao)
        {
            XElement decl = Copia(declaracao);
            XElement servico = decl.Element(N + "Servico"), valores = servico.Element(N + "Valores");
            Func<string, decimal> valor = nome => (decimal?)valores.Element(N + nome) ?? 0;
            decimal baseCalculo = valor("ValorServicos") - valor("ValorDeducoes") - valor("DescontoIncondicionado");
            decimal iss = Math.Round(baseCalculo * valor("Aliquota") / 100, 2, MidpointRounding.AwayFromZero);
            decimal liquido = valor("ValorServicos") - valor("ValorPis") - valor("ValorCofins") - valor("ValorInss") - valor("ValorIr")
                              - valor("ValorCsll") - valor("OutrasRetencoes") - valor("DescontoIncondicionado") - valor("DescontoCondicionado")
                              - ((string)servico.Element(N + "IssRetido") == "1" ? iss : 0);

            Nota nota = new Nota { Prestador = prestador, Rps = Chave(decl.Element(N + "Rps").Element(N + "IdentificacaoRps")),
                                   Numero = notas.Count(n => n.Prestador == prestador) + 1 };
            nota.CompNfse = E("CompNfse", E("Nfse", new XAttribute("versao", "2.01"), E("InfNfse", new XAttribute("Id", "NFSe" + nota.Numero),
                E("Numero", nota.Numero), E("CodigoVerificacao", Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper()), E("DataEmissao", Agora()),
                E("ValoresNfse", E("BaseCalculo", Dinheiro(baseCalculo)), E("Aliquota", Dinheiro(valor("Aliquota"))),
                                 E("ValorIss", Dinheiro(iss)), E("ValorLiquidoNfse", Dinheiro(liquido))),
                E("PrestadorServico", E("IdentificacaoPrestador", decl.Element(N + "Prestador").Elements())),
                E("OrgaoGerador", E("CodigoMunicipio", 2507507), E("Uf", "PB")),
                E("DeclaracaoPrestacaoServico", decl))));
            notas.Add(nota);
            return nota.CompNfse;
        }

        private static XElement E(string nome, params object[] conteudo)
        {
            return new XElement(N + nome, conteudo);
        }

        private static XElement Mensagem(string codigo, string texto)
        {
            return E("ListaMensagemRetorno", E("MensagemRetorno", E("Codigo", codigo), E("Mensagem", texto)));
        }

        // A copy of the element as received, without its signatures.
        private static XElement Copia(XElement elemento)
        {
            XElement copia = new XElement(elemento);
            copia.Descendants().Where(e => e.Name.Namespace != N).Remove();
            return copia;
        }

        private static string Documento(XElement cpfCnpj)
        {
            return cpfCnpj.Elements().First().Value;
        }

        private static string Chave(XElement identificacaoRps)
        {
            return string.Join("|", identificacaoRps.Elements().Select(e => e.Value));
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        private static string Dinheiro(decimal valor)
        {
            return valor.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
