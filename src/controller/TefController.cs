/*
 * Exposes the local Web API: a GET test route that returns fixed text, and a POST route that
 * starts a TEF sale.
 */
using System;
using System.Web.Http;
using Integrador_TEF.util;
using Integrador_TEF.entity;

namespace Integrador_TEF.controller
{
    public class TefController : ApiController
    {

        [Route("tef/teste")]
        [HttpGet]
        public string Teste()
        {
            return "Teste!";
        }

        [Route("tef/salvarPedido")]
        [HttpPost]
        public String SalvarPedido([FromBody] Pedido pedido)
        {

            pedido.Texto = TefUtil.EnviarPedidoTef(pedido);

            // Saved for ProcessaArquivo, which sends it with the confirmation once the TEF
            // answers.
            Properties.Settings.Default.Empresa = pedido.Empresa;
            Properties.Settings.Default.Save();

            return "Operação TEF iniciada com sucesso!";

        }

    }
}
