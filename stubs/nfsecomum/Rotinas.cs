// Stand-in for the suite's own library nfsecomum: the suite's common answers.
namespace nfsecomum
{
    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<ListaMensagemRetorno xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><MensagemRetorno><Codigo>N001</Codigo>" +
                   "<Mensagem>Operacao " + operacao + " nao implementada</Mensagem></MensagemRetorno></ListaMensagemRetorno>";
        }
    }
}
