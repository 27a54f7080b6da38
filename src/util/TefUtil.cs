using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Integrador_TEF.util
{
    /// <summary>
    /// Builds and writes the request files of the terminal's file exchange. Each request is "key =
    /// value" lines ending with "999-999 = 0".
    /// </summary>
    class TefUtil
    {

        /// <summary>
        /// Busca o diretório correto do TEFDial
        /// </summary>
        /// <returns></returns>
        public static DirectoryInfo GetPath()
        {
            // Le o caminho do diretório do Tef

            // Path Scope
            if (Directory.Exists(@"C:\Tef_Dial\"))
            {
                // The C:\Tef_Dial\ folder takes precedence. C:\Client\ is used only when it does
                // not exist. Both paths end in a backslash, so "Req" and "Resp" can be appended
                // directly.
                return new DirectoryInfo(@"C:\Tef_Dial\");
            }


            // Path Client
            return new DirectoryInfo(@"C:\Client\");
        }

        /// <summary>
        /// Verifica o DIAL utilizado é Scope ou Client
        /// </summary>
        /// <returns></returns>
        public static bool IsScope()
        {
            return new DirectoryInfo(@"C:\Tef_Dial\").Exists;
        }


        /// <summary>
        /// Busca o caminho do diretório de resposta
        /// </summary>
        /// <returns></returns>
        public static string GetRespPath()
        {
            return GetPath()?.ToString() + @"Resp";
        }

        /// <summary>
        /// Busca o caminho do diretório de requisição
        /// </summary>
        /// <returns></returns>
        public static string GetReqPath()
        {
            return GetPath()?.ToString() + @"Req";
        }

        /// <summary>
        /// Limpa os diretórios de request e resposta para iniciar as operações.
        /// </summary>
        public static void LimparDiretorios()
        {
            var d = new DirectoryInfo(GetReqPath());

            foreach (var fi in d.GetFiles())
            {
                fi.Delete();
            }

            d = new DirectoryInfo(GetRespPath());

            foreach (var fi in d.GetFiles())
            {
                fi.Delete();

            }

        }

        private static string ValorCampo(string valor)
        {
            // Rejects CR or LF inside a value so that one field cannot add extra lines to the
            // request file. A null value passes and becomes an empty field.
            if (valor != null && valor.IndexOfAny(new[] { '\r', '\n' }) >= 0)
            {
                throw new ArgumentException("Valor de campo TEF inválido.");
            }
            return valor;
        }

        private static void SaveFileReq(string conteudo)
        {
            var d = new DirectoryInfo(GetReqPath());

            // Only one request may be pending, so any earlier file in Req is removed first.
            foreach (var fi in d.GetFiles())
            {
                fi.Delete();
            }

            // The file is written in the parent folder and then moved in, so the terminal never
            // sees a partially written intpos.001.
            File.WriteAllText(GetPath()?.ToString() + @"intpos.001", conteudo);
            File.Delete(d + @"\intpos.001");
            File.Move(GetPath()?.ToString() + @"intpos.001", d + @"\intpos.001");
        }


        /// <summary>
        /// Envia um pedido para o TEF
        /// </summary>
        /// <param name="pedido"></param>
        /// <returns></returns>

        public static string EnviarPedidoTef(entity.Pedido pedido)
        {
            StringBuilder sb = new StringBuilder();
            // CRT starts a card transaction. Field 004-000 is always 0, and field 731-000 carries
            // the card type.
            sb.AppendLine("000-000 = CRT");
            sb.AppendLine("001-000 = " + ValorCampo(pedido.Venda));
            sb.AppendLine("002-000 = " + ValorCampo(pedido.Nota));
            sb.AppendLine("003-000 = " + ValorCampo(pedido.Valor));
            sb.AppendLine("004-000 = 0");
            sb.AppendLine("731-000 = " + ValorCampo(pedido.TipoCartao));
            sb.AppendLine("999-999 = 0");

            SaveFileReq(sb.ToString());


            return sb.ToString();
        }


        /// <summary>
        /// Envia uma confirmação de operação do TEF.
        /// </summary>
        /// <param name="propsResp"></param>
        public static void EnviarConfirmacaoTef(Dictionary<string, string> propsResp)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("000-000 = CNF");
            // The confirmation echoes fields 001, 002, 010, 012 and 027 of the reply. If any of
            // them is missing, a KeyNotFoundException is thrown.
            sb.AppendLine("001-000 = " + propsResp["001-000"]);
            sb.AppendLine("002-000 = " + propsResp["002-000"]);
            sb.AppendLine("010-000 = " + propsResp["010-000"]);
            sb.AppendLine("012-000 = " + propsResp["012-000"]);
            sb.AppendLine("027-000 = " + propsResp["027-000"]);
            sb.AppendLine("999-999 = 0");

            SaveFileReq(sb.ToString());

        }


        /// <summary>
        /// Same fields as EnviarConfirmacaoTef, with NCN in place of CNF.
        /// </summary>
        public static void EnviarCancelamentoTef(Dictionary<string, string> propsResp)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("000-000 = NCN");
            sb.AppendLine("001-000 = " + propsResp["001-000"]);
            sb.AppendLine("002-000 = " + propsResp["002-000"]);
            sb.AppendLine("010-000 = " + propsResp["010-000"]);
            sb.AppendLine("012-000 = " + propsResp["012-000"]);
            sb.AppendLine("027-000 = " + propsResp["027-000"]);
            sb.AppendLine("999-999 = 0");

            SaveFileReq(sb.ToString());
        }
    }
}
