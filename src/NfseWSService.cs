// SOAP proxy of the city of Joao Pessoa's NFS-e web service. Each operation sends the header and
// the request XML as text and returns the answer XML as text (outputXML).
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace nfse_joaopessoa
{
    /// <summary>
    /// No constructor sets the inherited Url, so callers must assign it before any operation.
    /// </summary>
    [WebServiceBinding(Name = "NfseWSServiceSoapBinding", Namespace = NS)]
    public class NfseWSService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Namespace of the SOAP actions and of the wrapper elements. The request XML is not parsed
        /// here but travels as a plain string in nfseDadosMsg, so its own namespace is untouched.
        /// </summary>
        private const string NS = "http://nfse.abrasf.org.br";

        /// <summary>
        /// The action is NS plus the operation name, and the request wrapper element takes the
        /// method's name, so renaming a public method changes what goes on the wire.
        /// </summary>
        [SoapDocumentMethod(NS + "/RecepcionarLoteRps", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: XmlElement("outputXML")]
        public string RecepcionarLoteRps(string nfseCabecMsg, string nfseDadosMsg) { return Chama(nfseCabecMsg, nfseDadosMsg); }

        [SoapDocumentMethod(NS + "/RecepcionarLoteRpsSincrono", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: XmlElement("outputXML")]
        public string RecepcionarLoteRpsSincrono(string nfseCabecMsg, string nfseDadosMsg) { return Chama(nfseCabecMsg, nfseDadosMsg); }

        [SoapDocumentMethod(NS + "/ConsultarLoteRps", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: XmlElement("outputXML")]
        public string ConsultarLoteRps(string nfseCabecMsg, string nfseDadosMsg) { return Chama(nfseCabecMsg, nfseDadosMsg); }

        [SoapDocumentMethod(NS + "/ConsultarNfsePorRps", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: XmlElement("outputXML")]
        public string ConsultarNfsePorRps(string nfseCabecMsg, string nfseDadosMsg) { return Chama(nfseCabecMsg, nfseDadosMsg); }

        [SoapDocumentMethod(NS + "/ConsultarNfsePorFaixa", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: XmlElement("outputXML")]
        public string ConsultarNfsePorFaixa(string nfseCabecMsg, string nfseDadosMsg) { return Chama(nfseCabecMsg, nfseDadosMsg); }

        [SoapDocumentMethod(NS + "/CancelarNfse", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: XmlElement("outputXML")]
        public string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg) { return Chama(nfseCabecMsg, nfseDadosMsg); }

        /// <summary>
        /// The compiler fills operacao with the calling method's name, which Invoke needs to find
        /// that method's SOAP attributes; Chama must therefore be called directly from the
        /// operation method, with operacao left out.
        /// </summary>
        private string Chama(string nfseCabecMsg, string nfseDadosMsg, [CallerMemberName] string operacao = null)
        {
            // Invoke returns the return value first in its array; these methods have no out
            // parameters.
            return (string)Invoke(operacao, new object[] { nfseCabecMsg, nfseDadosMsg })[0];
        }
    }
}
