using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.IO;

namespace nfsecomum
{
    public class AssinadorXml
    {
        /// <summary>
        /// Loads "&lt;cnpj&gt;.pfx" from the current directory. It returns the certificate whose
        /// serial number equals serial, compared after trimming and ignoring case, and throws if no
        /// certificate in the file matches.
        /// </summary>
        public static X509Certificate2 CarregaCertificadoPorSerial(string cnpj, string senha, string serial)
        {
            Log.WriteLine("Carrega certificado: " + cnpj + " " + serial);

            // Existence is only logged here; a missing file still reaches Import, which throws.
            if (File.Exists(cnpj.Trim() + ".pfx"))
            {
                Log.WriteLine("Certificado encontrado: " + cnpj.Trim() + ".pfx");
            }
            else
            {
                Log.WriteLine("Certificado nao encontrado: " + cnpj.Trim() + ".pfx");
            }

            X509Certificate2 certificado = null;

            X509Certificate2Collection colecao = new X509Certificate2Collection();

            // MachineKeySet with PersistKeySet keeps the imported private key in the machine key
            // store, so the process needs rights to write there.
            X509KeyStorageFlags Flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet;
            

            colecao.Import(cnpj.Trim() + ".pfx", senha, Flags);
            
            foreach (X509Certificate2 cert in colecao)
            {
                
                if (cert.SerialNumber.Trim().ToUpper().Equals(serial.Trim().ToUpper()))
                {
                    certificado = cert;
                    break;
                }
            }

            if (certificado == null)
            {
                throw new Exception("Certificado nao encontrado");
            }

            Log.WriteLine("Certificado carregado");

            return certificado;
            
        }

        /// <summary>
        /// Returns null when senha is blank, so callers must handle a missing certificate. A value
        /// of arquivo without a dot is taken as a serial number, not a path.
        /// </summary>
        public static X509Certificate2 CarregaCertificado(String cnpj, String senha, String arquivo)
        {
            if (senha.Trim().Length == 0)
            {
                return null;
            }

            // Busca por serial
            if (!arquivo.Contains("."))
            {
                return CarregaCertificadoPorSerial(cnpj, senha, arquivo);                
            }


            Log.WriteLine("Carrega certificado: " + cnpj);

            if (File.Exists(arquivo))
            {
                Log.WriteLine("Certificado encontrado: " + arquivo);
            }
            else
            {
                Log.WriteLine("Certificado nao encontrado: " + arquivo);
            }

            X509Certificate2Collection colecao = new X509Certificate2Collection();

            X509KeyStorageFlags Flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet;

            colecao.Import(arquivo, senha, Flags);

            // Seleciona o Certificado de A1
            foreach (X509Certificate2 cert in colecao)
            {
                String n = cert.GetName();
                bool Achou = false;

                foreach (X509Certificate2 cert2 in colecao)
                {
                    String n2 = cert2.GetIssuerName();

                    if (n2.Equals(n)) //Se o Certificado não é o da Cadeia de Certificação confere as propriedades que necessitam ser checadas
                    {
                        Achou = true;
                        break;
                    }
                }
                if (!Achou)
                {
                    return cert;
                }
            }
            return null;
        }

        /// <summary>
        /// Signs every element named tagAssinar in any namespace separately, each with its own
        /// Signature appended to that element's parent. Each element must carry the idRef
        /// attribute, otherwise reading its value throws.
        /// </summary>
        public static void AssinaXML_N(X509Certificate2 certificado, string tagAssinar, string idRef, ref XmlDocument doc)
        {
            XmlNodeList lobjListaNode = null;
            SignedXmlWithId Assinatura = null;
            Reference Referencia = null;
            KeyInfo KeyInfo = null;
            XmlElement signature = null;

            lobjListaNode = doc.GetElementsByTagName(tagAssinar, "*");

            // Appending a Signature adds no element named tagAssinar unless tagAssinar is
            // Signature, so index i still points at the same element when the list is read again
            // after signing.
            for (int i = 0; i < lobjListaNode.Count; i++)
            {
                try
                {
                    Assinatura = new SignedXmlWithId((XmlElement)lobjListaNode[i]);

                    Assinatura.SigningKey = certificado.PrivateKey;

                    XmlNodeList list = doc.GetElementsByTagName(tagAssinar);
                    // ElementoId is the fallback that GetIdElement returns when the "#" reference
                    // cannot be resolved by the standard lookup.
                    if (list != null && list.Count > 0)
                    {
                        Assinatura.ElementoId = (XmlElement)list[0];
                    }

                    //Adiciona a referencia pelo uri
                    Referencia = new Reference("#" + lobjListaNode[i].Attributes[idRef].Value);

                    //Add the first transform to the reference, which is the enveloped transform
                    Referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));

                    //Add the second required transform, to apply the canonicalization
                    Referencia.AddTransform(new XmlDsigC14NTransform(false));

                    //Add the reference to the SignedXml object
                    Assinatura.AddReference(Referencia);

                    //Cria uma nova key informacion
                    KeyInfo = new KeyInfo();

                    //Adiciona o X509 Data da chave
                    KeyInfo.AddClause(new KeyInfoX509Data(certificado));

                    //Adiciona a key info para o objeto de assinatura
                    Assinatura.KeyInfo = KeyInfo;

                    //Computa a assinatura digital da tag
                    Assinatura.ComputeSignature();

                    //Obtem um resultado parcial do XML assinado
                    signature = Assinatura.GetXml();

                    //Add the element back into our InfNFe node.
                    doc.GetElementsByTagName(tagAssinar, "*")[i].ParentNode.AppendChild(signature);
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Signs one element, or the whole document when tagAssinar is null. When tagAssinar and
        /// idRef are set, tagAssinatura is null and more than one element matches, all of them are
        /// signed through AssinaXML_N instead. The enveloped transform stays first so that the
        /// appended Signature is left out of the digest. With tagAssinatura set, the signature goes
        /// to the parent of the first tagAssinatura element and so becomes its sibling.
        /// </summary>
        public static void AssinaXML(X509Certificate2 certificado, string tagAssinar, string idRef, string tagAssinatura, ref XmlDocument doc)
        {
            XmlNodeList lobjLista = null;
            SignedXmlWithId Assinatura = null;
            Reference Referencia = null;
            KeyInfo KeyInfo = null;
            XmlElement signature = null;
            int indiceReferencia = 0;

            if ((tagAssinar != null) && (idRef != null) && (tagAssinatura == null))
            {
                lobjLista = doc.GetElementsByTagName(tagAssinar, "*");

                if (lobjLista.Count > 1)
                {
                    AssinaXML_N(certificado,
                        tagAssinar,
                        idRef,
                        ref doc);
                    return;
                }
            }

            if (tagAssinar != null)
            {
                lobjLista = doc.GetElementsByTagName(tagAssinar, "*");

                // Picks the first matching element that has the idRef attribute. If none has it,
                // index 0 stays and reading the attribute below throws.
                if (idRef != null)
                {
                    for (int i = 0; i < lobjLista.Count; i++)
                    {
                        if (lobjLista[i].Attributes != null && lobjLista[i].Attributes[idRef] != null)
                        {
                            indiceReferencia = i;
                            break;
                        }
                    }
                }

                Assinatura = new SignedXmlWithId((XmlElement)lobjLista[indiceReferencia]);
            }
            else
                Assinatura = new SignedXmlWithId(doc);

            // certificado must hold a private key. A null certificate, which CarregaCertificado
            // can return, throws here.
            Assinatura.SigningKey = certificado.PrivateKey;

            if (tagAssinar != null && idRef != null)
            {
                XmlNodeList list = doc.GetElementsByTagName(tagAssinar);
                if (list != null && list.Count > 0)
                {
                    Assinatura.ElementoId = (XmlElement)lobjLista[indiceReferencia];

                }

                //Adiciona a referencia pelo uri
                Referencia = new Reference("#" + lobjLista[indiceReferencia].Attributes[idRef].Value);
            }
            else
            {
                // Used when tagAssinar or idRef is null. No "#" lookup happens, so ElementoId is
                // not needed.
                Referencia = new Reference();
                Referencia.Uri = "";
            }

            //Add the first transform to the reference, which is the enveloped transform
            Referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));

            //Add the second required transform, to apply the canonicalization
            Referencia.AddTransform(new XmlDsigC14NTransform(false));

            //Add the reference to the SignedXml object
            Assinatura.AddReference(Referencia);

            //Cria uma nova key informacion
            KeyInfo = new KeyInfo();

            //Adiciona o X509 Data da chave
            KeyInfo.AddClause(new KeyInfoX509Data(certificado));

            //Adiciona a key info para o objeto de assinatura
            Assinatura.KeyInfo = KeyInfo;

            //Computa a assinatura digital da tag
            Assinatura.ComputeSignature();

            //Obtem um resultado parcial do XML assinado
            signature = Assinatura.GetXml();

            //Inseri o elemento do nó pai que contém a assinatura no nó de assinatura recuperado da classe do documento xml
            if (tagAssinar != null)
            {
                //Caso não seja informado o elemento Signature, ele insere o elemento no parent do elemento que foi assinado.                    
                if (tagAssinatura == null)
                    doc.GetElementsByTagName(tagAssinar, "*")[indiceReferencia].ParentNode.AppendChild(signature);
                else
                    //Caso seja informado o elemento Signature, ele insere o elemento no xml passado dentro dessa tag
                    doc.GetElementsByTagName(tagAssinatura, "*")[0].ParentNode.AppendChild(signature);
            }
            else
                doc.DocumentElement.AppendChild(doc.ImportNode(signature, true));
        }

        /// <summary>
        /// Performs the same steps as AssinaXML; a change made to one is not reflected in the
        /// other.
        /// </summary>
        public static void AssinaXML2(X509Certificate2 certificado, string tagAssinar, string idRef, string tagAssinatura, ref XmlDocument doc)
        {
            XmlNodeList lobjLista = null;
            SignedXmlWithId Assinatura = null;
            Reference Referencia = null;
            KeyInfo KeyInfo = null;
            XmlElement signature = null;
            int indiceReferencia = 0;

            if ((tagAssinar != null) && (idRef != null) && (tagAssinatura == null))
            {
                lobjLista = doc.GetElementsByTagName(tagAssinar, "*");

                if (lobjLista.Count > 1)
                {
                    AssinaXML_N(certificado,
                        tagAssinar,
                        idRef,
                        ref doc);
                    return;
                }
            }

            if (tagAssinar != null)
            {
                lobjLista = doc.GetElementsByTagName(tagAssinar, "*");

                if (idRef != null)
                {
                    for (int i = 0; i < lobjLista.Count; i++)
                    {
                        if (lobjLista[i].Attributes != null && lobjLista[i].Attributes[idRef] != null)
                        {
                            indiceReferencia = i;
                            break;
                        }
                    }
                }

                Assinatura = new SignedXmlWithId((XmlElement)lobjLista[indiceReferencia]);
            }
            else
                Assinatura = new SignedXmlWithId(doc);

            Assinatura.SigningKey = certificado.PrivateKey;

            if (tagAssinar != null && idRef != null)
            {
                XmlNodeList list = doc.GetElementsByTagName(tagAssinar);
                if (list != null && list.Count > 0)
                {
                    Assinatura.ElementoId = (XmlElement)lobjLista[indiceReferencia];

                }

                //Adiciona a referencia pelo uri
                Referencia = new Reference("#" + lobjLista[indiceReferencia].Attributes[idRef].Value);
            }
            else
            {
                Referencia = new Reference();
                Referencia.Uri = "";
            }

            //Add the first transform to the reference, which is the enveloped transform
            Referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));

            //Add the second required transform, to apply the canonicalization
            Referencia.AddTransform(new XmlDsigC14NTransform(false));

            //Add the reference to the SignedXml object
            Assinatura.AddReference(Referencia);

            //Cria uma nova key informacion
            KeyInfo = new KeyInfo();

            //Adiciona o X509 Data da chave
            KeyInfo.AddClause(new KeyInfoX509Data(certificado));

            //Adiciona a key info para o objeto de assinatura
            Assinatura.KeyInfo = KeyInfo;

            //Computa a assinatura digital da tag
            Assinatura.ComputeSignature();

            //Obtem um resultado parcial do XML assinado
            signature = Assinatura.GetXml();

            //Inseri o elemento do nó pai que contém a assinatura no nó de assinatura recuperado da classe do documento xml
            if (tagAssinar != null)
            {
                //Caso não seja informado o elemento Signature, ele insere o elemento no parent do elemento que foi assinado.                    
                if (tagAssinatura == null)
                    doc.GetElementsByTagName(tagAssinar, "*")[indiceReferencia].ParentNode.AppendChild(signature);
                else
                    //Caso seja informado o elemento Signature, ele insere o elemento no xml passado dentro dessa tag
                    doc.GetElementsByTagName(tagAssinatura, "*")[0].ParentNode.AppendChild(signature);
            }
            else
                doc.DocumentElement.AppendChild(doc.ImportNode(signature, true));
        }
    }

    /// <summary>
    /// SignedXml whose id lookup falls back to ElementoId, so a "#" reference can go through the
    /// attribute named by idRef.
    /// </summary>
    class SignedXmlWithId : SignedXml
    {
        public XmlElement ElementoId;
        
        public SignedXmlWithId(XmlDocument xml) : base(xml)
        {
        }

        public SignedXmlWithId(XmlElement xmlElement) : base(xmlElement)
        {
        }

        /// <summary>
        /// The base lookup only matches attributes named Id, id or ID, so references through any
        /// other attribute name land here. ElementoId must be set before ComputeSignature in that
        /// case, otherwise the log line throws. The fallback is returned whatever id was asked for.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            XmlElement elem  =  base.GetIdElement(doc, id);
            if (elem == null)
            {
                Log.WriteLine("Referencia para assinatura nao encontrada: " + id);
                Log.WriteLine("Usar: " + ElementoId.Name); 
                elem = ElementoId;
            }

            return elem;
        }
    }
}
