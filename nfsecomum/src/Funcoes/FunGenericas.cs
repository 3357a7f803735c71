using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using integrador_nfse;

namespace Funcoes
{
    public class FunGenericas
    {
        /// <summary>
        /// Reads integrador_nfse.xml from the working directory and returns the text of the tag in
        /// the filial whose cnpj matches. A filial or tag that is absent, or an empty tag, gives "".
        /// </summary>
        public static String CarregaTagIntegrador_nfse(String psCnpj, String psTag)
        {
            parametros oParametros;
            XmlSerializer serializer = new XmlSerializer(typeof(parametros));
            using (StreamReader sr = new StreamReader("integrador_nfse.xml"))
            {
                oParametros = (parametros)serializer.Deserialize(sr);
            }

            if (oParametros.filial == null)
                return "";

            foreach (tcFilial filial in oParametros.filial)
            {
                if (filial.cnpj != null && filial.cnpj.Trim().Equals(psCnpj.Trim()))
                {
                    FieldInfo campo = typeof(tcFilial).GetField(psTag);
                    String valor = campo == null ? null : campo.GetValue(filial) as String;
                    return valor == null ? "" : valor;
                }
            }
            return "";
        }

        /// <summary>
        /// The NFS-e number as ABRASF's tsNumeroNfse, a whole number with no leading zeros:
        /// "0002019" gives "2019".
        /// </summary>
        public static String NumeroNotaPadraoAbrasf(String psNumeroNota)
        {
            return Int64.Parse(psNumeroNota.Trim()).ToString();
        }
    }
}
