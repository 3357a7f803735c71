/*
 * Classes that XmlSerializer maps to and from a parameters document. The root, parametros, holds
 * the filial entries. Each entry is a tcFilial with its connection, certificate, retry and
 * directory settings, plus any number of name and value Complemento pairs.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace integrador_nfse {
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/integrador_nfse.xsd")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.beltaro.com.br/integrador_nfse.xsd", IsNullable=false)]
	public class parametros {
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to build the root while reading.
		/// </summary>
		public parametros(){}

		/// <summary>
		/// On an array, XmlElement writes each entry as a repeated filial element directly under
		/// the root, with no wrapper element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("filial")]
		public tcFilial[] filial;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/integrador_nfse.xsd")]
	public class tcFilial {

		public string cnpj;

		public string plugin;

		public string ambiente;

		public string url_producao;

		public string url_homologacao;

		public string certificado;

		public string senha;

		/// <summary>
		/// The schema type integer maps to a string here, so the number is kept as text and is not
		/// converted to a numeric type.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
		public string tentativas;

		[System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
		public string intervalo;

		public string chave;

		public string numeroNotaPrefeitura;

		public string url_beltaro;

		public string criptografia;

		public string DirXmlPrefeituraConsulta;

		public string DirXmlPrefeituraCancelamento;

		[System.Xml.Serialization.XmlElementAttribute("Complemento")]
		public tcFilialComplemento[] Complemento;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/integrador_nfse.xsd")]
	public class tcFilialComplemento {

		public string Nome;

		public string Valor;
	}

}
