/*
 * XmlSerializer maps Beltaro request documents onto these classes. The five classes with an
 * XmlRoot can be read as whole documents, and each holds an Ambiente string beside one ABRASF
 * request; the other classes describe the nested parts. Only a few elements get named fields. On
 * reading, every other child element or attribute lands in the Any and AnyAttr arrays, and
 * serializing writes them back, which is how plugin_simulador's MensagemAbrasf rebuilds a full
 * ABRASF message from classes that name little more than CpfCnpj. Named elements are qualified by
 * the Beltaro namespace, and that rebuild swaps it for the ABRASF one.
 */
using System.Xml;
using System.Xml.Serialization;

namespace nfsetipos {
	/// <summary>
	/// Request types of nfse_beltaro.xsd. The city plugin receives the whole object and sends the
	/// request on, so every class keeps, in Any and AnyAttr, the elements and attributes it does
	/// not name.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd", IsNullable=false)]
	public class BeltaroEnviarLoteRpsEnvio {

		/// <summary>
		/// Read from an Ambiente child element; MensagemAbrasf writes out only the
		/// EnviarLoteRpsEnvio field, so this value never reaches the ABRASF message.
		/// </summary>
		public string Ambiente;

		/// <summary>
		/// The field name is the element name, so the child must be called EnviarLoteRpsEnvio; the
		/// ABRASF request sits one level below the root, not at it.
		/// </summary>
		public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;

		/// <summary>
		/// The Nome and Valor pairs travel beside the ABRASF request; plugin_simulador only logs
		/// their names and sends none of them.
		/// </summary>
		public tcComplementoLote ComplementoLote;

		/// <summary>
		/// With no name given, this collects every child element that matches none of the named
		/// fields, in any namespace, and serializing writes them back out.
		/// </summary>
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		/// <summary>
		/// Collects the attributes that no field maps, so they are written back too.
		/// </summary>
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class EnviarLoteRpsEnvio {

		/// <summary>
		/// Only CpfCnpj is named here; the rest of the lote, including the
		/// InfDeclaracaoPrestacaoServico elements the server reads, is carried in tcLoteRps.Any.
		/// </summary>
		public tcLoteRps LoteRps;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcLoteRps {

		/// <summary>
		/// Named because the data lake and plugin_simulador's polling read Item and ItemElementName
		/// from it.
		/// </summary>
		public tcCpfCnpj CpfCnpj;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		/// <summary>
		/// The LoteRps Id attribute lands here, and it has to survive the rebuild because
		/// plugin_simulador's signature over LoteRps refers to it by that Id.
		/// </summary>
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	/// <summary>
	/// Item is the text of the Cnpj or Cpf element; ItemElementName keeps which of the two it was.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcCpfCnpj {

		/// <summary>
		/// The element name decides the choice. Reading Cnpj or Cpf stores the text here and the
		/// matching ItemChoiceType in ItemElementName, and writing uses ItemElementName to pick the
		/// name back. A new object with only Item set writes Cnpj, because Cnpj is the enum's zero
		/// value.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Cnpj", typeof(string))]
		[System.Xml.Serialization.XmlElementAttribute("Cpf", typeof(string))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
		public string Item;

		/// <summary>
		/// XmlIgnore keeps this from being written as an element of its own; it only carries the
		/// choice made for Item.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public ItemChoiceType ItemElementName;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	/// <summary>
	/// Member names must match the element names Cnpj and Cpf: the serializer pairs them with
	/// Item's choices, and plugin_simulador writes the enum's text directly as a tag name.
	/// IncludeInSchema false leaves the enum out of any generated schema.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd", IncludeInSchema=false)]
	public enum ItemChoiceType {
		Cnpj,
		Cpf,
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcComplementoLote {

		/// <summary>
		/// Complemento elements repeat directly under ComplementoLote, with no wrapper element
		/// around the array.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Complemento")]
		public tcComplemento[] Complemento;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcComplemento {

		public string Nome;

		public string Valor;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcIdentificacaoPrestador {

		/// <summary>
		/// The three query requests share this class; every element of the prestador other than
		/// CpfCnpj goes to Any.
		/// </summary>
		public tcCpfCnpj CpfCnpj;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd", IsNullable=false)]
	public class BeltaroConsultarLoteRpsEnvio {

		public string Ambiente;

		public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class ConsultarLoteRpsEnvio {

		/// <summary>
		/// Protocolo has no named field, so it travels in Any; the server reads it from the rebuilt
		/// message to find the lote.
		/// </summary>
		public tcIdentificacaoPrestador Prestador;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd", IsNullable=false)]
	public class BeltaroCancelarNfseEnvio {

		public string Ambiente;

		public CancelarNfseEnvio CancelarNfseEnvio;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class CancelarNfseEnvio {

		/// <summary>
		/// plugin_simulador signs InfPedidoCancelamento after the rebuild, so that element's Id
		/// attribute must survive in tcInfPedidoCancelamento.AnyAttr.
		/// </summary>
		public tcPedidoCancelamento Pedido;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcPedidoCancelamento {

		public tcInfPedidoCancelamento InfPedidoCancelamento;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcInfPedidoCancelamento {

		/// <summary>
		/// The Numero of the NFS-e to cancel has no named field and travels in
		/// tcIdentificacaoNfse.Any; the server matches it together with the CpfCnpj.
		/// </summary>
		public tcIdentificacaoNfse IdentificacaoNfse;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class tcIdentificacaoNfse {

		public tcCpfCnpj CpfCnpj;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd", IsNullable=false)]
	public class BeltaroConsultarNfseEnvio {

		public string Ambiente;

		/// <summary>
		/// The field, and so the element, is named ConsultarNfseFaixaEnvio although the class is
		/// BeltaroConsultarNfseEnvio; the plugin rebuilds the message under that same root name.
		/// </summary>
		public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class ConsultarNfseFaixaEnvio {

		/// <summary>
		/// NumeroNfseInicial and NumeroNfseFinal, which the server reads as the range, have no
		/// named fields and travel in Any.
		/// </summary>
		public tcIdentificacaoPrestador Prestador;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd", IsNullable=false)]
	public class BeltaroConsultarNfseRpsEnvio {

		public string Ambiente;

		public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.beltaro.com.br/nfse_beltaro.xsd")]
	public class ConsultarNfseRpsEnvio {

		/// <summary>
		/// The IdentificacaoRps (Numero, Serie, Tipo) that the server uses to look up the NFS-e
		/// travels in Any.
		/// </summary>
		public tcIdentificacaoPrestador Prestador;

		[System.Xml.Serialization.XmlAnyElementAttribute()]
		public XmlElement[] Any;

		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public XmlAttribute[] AnyAttr;
	}
}
