/*
 * Collects the names of elements that hold non-blank text in two XML files, as "<name>" strings.
 * Names under the first BeltaroEnviarLoteRpsEnvio element go into VariaveisRps, then names under
 * the first Nfse element go into VariaveisNfse. SetaValor pads values and reformats dashed dates.
 */
using System;
using System.Xml;

namespace configurador
{
	public class VariaveisFormatacao
	{
		public System.Collections.ArrayList VariaveisRps;
		public System.Collections.ArrayList VariaveisNfse;

		private int seq = 0;
		/// <summary>
		/// Chooses the list that ImprimeNo fills. Carrega sets it false after the first file and
		/// never resets it.
		/// </summary>
		private bool rps = true;

		public VariaveisFormatacao()
		{
			VariaveisRps = new System.Collections.ArrayList();

			VariaveisNfse = new System.Collections.ArrayList();
		}

		private void ImprimeNo(string nome)
		{
			seq++;
			string nomeC = "<" + nome + ">";
			if (rps)
				VariaveisRps.Add(nomeC);
			else
				VariaveisNfse.Add(nomeC);
		}

		private void ListaFilhos(XmlNode pai)
		{
			{
				// Only leaf text nodes are recorded, and repeated element names are added once per
				// occurrence.
				foreach (XmlNode no in pai.ChildNodes)
				{
					if (no.HasChildNodes)
					{
						ListaFilhos(no);
					}
					else
					{
						if (no.LocalName.Equals("#text") && no.InnerText.Trim().Length>0)
							ImprimeNo(no.ParentNode.LocalName);
					}
				}
				if (pai.LocalName.Equals("#text") && pai.InnerText.Trim().Length > 0)
					ImprimeNo(pai.ParentNode.LocalName);
			}
		}

		public void Carrega(string ArqRps, string ArqNfse)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ArqRps);
			XmlNodeList list = doc.GetElementsByTagName("BeltaroEnviarLoteRpsEnvio", "*");
			if (list != null && list.Count>0)
			{
				ListaFilhos(list[0]);
			}

			seq = 0;
			rps = false;

			doc = new XmlDocument();
			doc.Load(ArqNfse);
			XmlNodeList listn = doc.GetElementsByTagName("Nfse", "*");
			if (listn != null && listn.Count > 0)
			{
				ListaFilhos(listn[0]);
			}
		}

		public static string SetaValor(string nome, string texto, string tag)
		{
			if (texto == null)
				return "";
			if (nome.StartsWith("Data"))
			{
				if (texto.Trim().Length == 19 && texto.Substring(4, 1).Equals("-"))
				{
					// yyyy-MM-ddThh:mm:ss becomes dd/MM/yyyy hh:mm:ss.
					texto = texto.Substring(8, 2) + "/" + texto.Substring(5, 2) + "/" + texto.Substring(0, 4) + " " + texto.Substring(11, 8);
				}
				if (texto.Trim().Length == 10 && texto.Substring(4, 1).Equals("-"))
				{
					texto = texto.Substring(8, 2) + "/" + texto.Substring(5, 2) + "/" + texto.Substring(0, 4);
				}
			}

			// Pads to the tag length plus two: tag "Valor" widens "1" to seven characters.
			if (texto.Length < tag.Length + 2)
				return texto.PadRight(tag.Length + 2);
			else
				return texto;
		}
	}
}
