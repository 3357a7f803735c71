#!/usr/bin/env bash
# Posts a request file to a web method of the started service (SOAP 1.1) and prints the reply XML.
# Use: exemplos/chama.sh BeltaroEnviarLoteRps exemplos/enviar_lote.xml
set -euo pipefail
URL=${URL:-http://127.0.0.1:8080/IntegradorNFSe.asmx}
envio=$(sed -e 's/&/\&amp;/g' -e 's/</\&lt;/g' -e 's/>/\&gt;/g' "$2")
curl -s "$URL" -H 'Content-Type: text/xml; charset=utf-8' -H "SOAPAction: \"http://tempuri.org/$1\"" --data-binary @- <<SOAP |
<?xml version="1.0" encoding="utf-8"?>
<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body><$1 xmlns="http://tempuri.org/"><envio>$envio</envio></$1></soap:Body></soap:Envelope>
SOAP
sed -e 's/.*<'"$1"'Result>//' -e 's/<\/'"$1"'Result>.*//' -e 's/&lt;/</g' -e 's/&gt;/>/g' -e 's/&quot;/"/g' -e 's/&amp;/\&/g'
echo
