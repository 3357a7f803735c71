// STAND-IN: the data lake's client, datalake_json.dll. It sends nothing: each call appends what it
// was given (the operation, the CNPJ read from the request, the protocolo or note number) to
// DataLake/DataLake_<cnpj>/datalake_json.log under the working folder.
using System;
using System.IO;
using nfsetipos;

namespace datalake_json
{
    public class DataLakeJson
    {
        public void MontaJsonProductsSoldItems(BeltaroEnviarLoteRpsEnvio envio, String protocolo)
        {
            Registra("MontaJsonProductsSoldItems", envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "protocolo " + protocolo);
        }

        public void EnviaJsonProductsSoldItems(BeltaroConsultarLoteRpsEnvio envio, String numero)
        {
            Registra("EnviaJsonProductsSoldItems", envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "nota " + numero);
        }

        public void EnviaJsonSoldItemsCancelado(BeltaroCancelarNfseEnvio envio, String numero)
        {
            Registra("EnviaJsonSoldItemsCancelado", envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "nota " + numero);
        }

        static void Registra(String operacao, String cnpj, String valor)
        {
            String pasta = Path.Combine(Directory.GetCurrentDirectory(), "DataLake", "DataLake_" + cnpj);
            Directory.CreateDirectory(pasta);
            File.AppendAllText(Path.Combine(pasta, "datalake_json.log"), operacao + ";" + cnpj + ";" + valor + Environment.NewLine);
        }
    }
}
