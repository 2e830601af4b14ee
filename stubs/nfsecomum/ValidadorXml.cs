// Stand-in for the suite's own library nfsecomum: validation against a schema file in the
// program's folder.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace nfsecomum
{
    public static class ValidadorXml
    {
        /// <summary>
        /// Throws with every validation message when the document does not follow the schema.
        /// </summary>
        public static void ValidaXML(string ns, string arquivoXsd, XmlDocument doc)
        {
            StringBuilder erros = new StringBuilder();
            doc.Schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivoXsd));
            doc.Validate((sender, e) => erros.AppendLine(e.Message));
            if (erros.Length > 0)
                throw new Exception("XML invalido para " + arquivoXsd + ":\r\n" + erros);
        }
    }
}
