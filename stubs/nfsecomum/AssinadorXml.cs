// Stand-in for the suite's own library nfsecomum: enveloped XML-DSig signing of the elements that
// carry an Id.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace nfsecomum
{
    public static class AssinadorXml
    {
        /// <summary>
        /// Signs every element named elemento that carries the attribute atributo, referencing
        /// "#" + its value. The Signature goes into the enclosing element named pai or, when pai is
        /// null, into the signed element's parent.
        /// </summary>
        public static void AssinaXML(X509Certificate2 certificado, string elemento, string atributo, string pai, ref XmlDocument doc)
        {
            List<XmlElement> elementos = doc.GetElementsByTagName(elemento, "*").Cast<XmlElement>().Where(e => e.HasAttribute(atributo)).ToList();
            foreach (XmlElement e in elementos)
            {
                SignedXml assinatura = new SignedXml(doc);
                assinatura.SigningKey = certificado.PrivateKey;
                Reference referencia = new Reference("#" + e.GetAttribute(atributo));
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo = new KeyInfo();
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();

                XmlNode destino = e.ParentNode;
                while (pai != null && destino.LocalName != pai)
                    destino = destino.ParentNode;
                destino.AppendChild(doc.ImportNode(assinatura.GetXml(), true));
            }
        }
    }
}
