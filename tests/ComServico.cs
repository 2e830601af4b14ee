/*
 * Base for the xUnit test classes, which build a new instance for each test, so each test gets a
 * server with no earlier state and stops it in Dispose. Helpers load a sample request from the
 * output folder, run an operation against this test's URL, and pick elements of the answer by
 * local name in the ABRASF namespace. Turning off parallel runs keeps tests that share files in
 * the program's folder from overlapping.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using example;
using nfse_servidor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // Each test runs the jobs as the example joins them, against its own stand-in service
    // started in the test's process on a new loopback port.
    public abstract class ComServico : IDisposable
    {
        protected static readonly XNamespace N = "http://www.abrasf.org.br/nfse.xsd";
        protected static readonly string pasta = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Interlocked.Increment returns the new value, so the first test listens on port 18090,
        /// the next on 18091, and so on, with no two instances sharing a port.
        /// </summary>
        private static int porta = 18089;
        private readonly ServidorNfse servidor;
        protected readonly string url;

        protected ComServico()
        {
            url = "http://localhost:" + Interlocked.Increment(ref porta) + "/";
            servidor = new ServidorNfse(url);
            servidor.Inicia();
        }

        public void Dispose()
        {
            servidor.Para();
        }

        // The example's sample request of the operation.
        protected static T Amostra<T>(string operacao)
        {
            return (T)Program.Le(operacao, Path.Combine(pasta, operacao + ".xml"));
        }

        protected string Executa(string operacao, object envio = null, X509Certificate2 certificado = null)
        {
            return Program.Executa(operacao, envio ?? Amostra<object>(operacao), url, certificado);
        }

        protected static XElement[] Elementos(string xml, string nome)
        {
            return XDocument.Parse(xml).Descendants(N + nome).ToArray();
        }

        protected static string Valor(string xml, string nome)
        {
            // Takes the text of the first match in document order, including the text of all its
            // descendants. When nothing matches, the [0] throws IndexOutOfRangeException.
            return Elementos(xml, nome)[0].Value;
        }
    }
}
