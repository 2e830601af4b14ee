// Does the suite's part: creates the plug-in, reads a request of the suite's model from a file,
// runs one job against a URL and prints the answer.
// example.exe <operacao> [requisicao.xml url [certificado.pfx senha]]
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace example
{
    /// <summary>
    /// Command-line driver: Main turns the arguments into a certificate and a request object,
    /// Executa hands them to one plug-in method, and Main prints whatever text comes back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // The certificate is loaded only when a fourth argument is given, with an empty
                // password when the fifth is absent; otherwise null reaches the plug-in.
                X509Certificate2 certificado = args.Length > 3 ? new X509Certificate2(args[3], args.Length > 4 ? args[4] : "") : null;
                // With no arguments at all, args[0] throws and the catch below reports it. The
                // request file is read only when a second argument exists, so Versao and
                // RetornaURLs can run with the operation alone.
                Console.WriteLine(Executa(args[0], args.Length > 1 ? Le(args[0], args[1]) : null, args.Length > 2 ? args[2] : null, certificado));
                return 0;
            }
            catch (Exception e)
            {
                // Every failure, from a bad argument to an exception inside the plug-in, ends here
                // as its message alone and exit code 1.
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        // Reads the request of the operation from a file in the suite's model.
        public static object Le(string operacao, string arquivo)
        {
            // Both EnviarLoteRps and EnviarLoteRpsSincrono map to
            // nfsetipos.BeltaroEnviarLoteRpsEnvio, the type both cases in Executa cast to.
            // Assembly.GetType looks only in the assembly that defines IPluginSolucao and returns
            // null when the name is absent there.
            Type tipo = typeof(IPluginSolucao).Assembly.GetType("nfsetipos.Beltaro" + operacao.Replace("Sincrono", "") + "Envio");
            if (tipo == null) throw new ArgumentException("Operacao desconhecida: " + operacao);
            using (Stream leitor = File.OpenRead(arquivo))
                return new XmlSerializer(tipo).Deserialize(leitor);
        }

        /// <summary>
        /// The switch casts envio to the type its plug-in method expects, so a request of another
        /// type throws InvalidCastException, while a null envio is passed on as null.
        /// </summary>
        public static string Executa(string operacao, object envio, string url, X509Certificate2 certificado)
        {
            // A new plug-in is created on each call, so nothing carries over between runs.
            IPluginSolucao plugin = new plugins.plugin_joaopessoa();
            string resposta = null, homologacao = null;
            switch (operacao)
            {
                case "Versao":
                    plugin.Versao(ref resposta);
                    break;
                case "RetornaURLs":
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                    resposta = "producao: " + resposta + Environment.NewLine + "homologacao: " + homologacao;
                    break;
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps((BeltaroEnviarLoteRpsEnvio)envio, url, certificado, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    // The fixed 1 and 0 fill the interface's tentativas and intervalo parameters.
                    plugin.BeltaroEnviarLoteRpsSincrono((BeltaroEnviarLoteRpsEnvio)envio, url, certificado, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps((BeltaroConsultarLoteRpsEnvio)envio, url, certificado, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps((BeltaroConsultarNfseRpsEnvio)envio, url, certificado, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse((BeltaroConsultarNfseEnvio)envio, url, certificado, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse((BeltaroCancelarNfseEnvio)envio, url, certificado, ref resposta);
                    break;
                default:
                    throw new ArgumentException("Operacao desconhecida: " + operacao);
            }
            // Null when the plug-in leaves resposta unset; Main then prints an empty line.
            return resposta;
        }
    }
}
