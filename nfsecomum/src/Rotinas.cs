/*
 * Builds fixed XML error replies in the ABRASF namespace so callers can return a well-formed
 * response instead of failing. Each reply carries a list with one return message holding a code, a
 * text and a correction hint: E97 for an unimplemented operation, E98 for any exception and E99
 * for a batch not yet processed.
 */
using System;

namespace nfsecomum
{
    public class Rotinas
    {
        /********************************************************************
        * GERA XML INDICANDO QUE A OPERAÇÃO NÃO FOI IMPLMENTADA NO INTEGRADOR
        ********************************************************************/
        public static String OperacaoNaoImplementada(String operacao)
        {
            // Only ConsultarLoteRps gets an extra Situacao element with value 2; every other
            // operation gets the plain message list.
            if (operacao.Equals("ConsultarLoteRps"))
                return "<"+operacao+"Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>2</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E97</Codigo><Mensagem>Método não implementado</Mensagem><Correcao>Somente utilizar esse método quando for implementado</Correcao></MensagemRetorno></ListaMensagemRetorno></"+operacao+"Resposta>";
            else  
                return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E97</Codigo><Mensagem>Método não implementado</Mensagem><Correcao>Somente utilizar esse método quando for implementado</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }

        /********************************************************************
        * GERA XML DE RETORNO PARA QUALQUER OPERAÇÃO COM ERRO
        ********************************************************************/
        public static String RetornaExcecao(String operacao, String excecao)
        {
            // The root element is the operation name plus "Resposta", e.g. "CancelarNfse" gives
            // CancelarNfseResposta; the exception text sits in CDATA so characters such as "<" or
            // "&" need no escaping.
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E98</Codigo><Mensagem><![CDATA[" + excecao + "]]></Mensagem><Correcao>Verificar erro</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }

        /********************************************************************
        * GERA XML INFORMANDO QUE O LOTE AINDA NÃO FOI PROCESSADO
        ********************************************************************/
        public static String LoteNaoProcessado()
        {
            // The root is always EnviarLoteRpsResposta, whatever operation asked.
            return "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>O lote ainda não foi processado</Mensagem><Correcao>Consulte o lote novamente mais tarde</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
        }

    }
}
