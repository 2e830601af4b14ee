// Stand-in for the suite's own library Funcoes: the provider settings of the suite's
// configurator, kept in configurador.xml in the program's folder.
using System;
using System.IO;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// The value of setting nome for the provider cpfCnpj, or "" when the file, the provider or
        /// the setting is absent.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cpfCnpj, string nome)
        {
            string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configurador.xml");
            if (!File.Exists(arquivo)) return "";
            XmlDocument doc = new XmlDocument();
            doc.Load(arquivo);
            foreach (XmlElement prestador in doc.GetElementsByTagName("Prestador"))
            {
                if (prestador.GetAttribute("CpfCnpj") == cpfCnpj && prestador[nome] != null)
                    return prestador[nome].InnerText;
            }
            return "";
        }
    }
}
