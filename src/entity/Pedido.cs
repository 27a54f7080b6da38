/*
 * Holds the sale posted to tef/salvarPedido. Empresa, Venda, Nota, Valor and TipoCartao come from
 * the request body, and the controller fills Texto with the request text written for the TEF.
 */
using System;
namespace Integrador_TEF.entity
{
    public class Pedido
    {
        private String empresa;
        private String venda;
        private String nota;
        /// <summary>
        /// Kept as a string and written unchanged into field 003-000; a value containing a line
        /// break is rejected by TefUtil.
        /// </summary>
        private String valor;
        private String tipoCartao;
        private String texto;
        public String Empresa
        {
            get { return empresa; }
            set { empresa = value; }
        }
        public String Venda
        {
            get { return venda; }
            set { venda = value; }
        }
        public String Nota
        {
            get { return nota; }
            set { nota = value; }
        }
        public String Valor
        {
            get { return valor; }
            set { valor = value; }
        }
        public String TipoCartao
        {
            get { return tipoCartao; }
            set { tipoCartao = value; }
        }
        public String Texto
        {
            get { return texto; }
            set { texto = value; }
        }


    }
}
