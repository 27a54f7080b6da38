/*
 * Runs a tray application that hosts a local HTTP API and polls the TEF response directory once a
 * second. Startup clears the request and response directories, shows a tray icon with an exit
 * item, opens a self-hosted Web API on port 8999, and starts a timer. Each tick hands .001 and
 * .sts files to ProcessaArquivo. For a successful intpos.001, ProcessaArquivo forwards the raw
 * text to the sales system and then writes a confirmation or cancellation request for the TEF.
 * Errors appear as balloon tips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web.Http;
using System.Windows.Forms;
using Integrador_TEF.controller;
using Integrador_TEF.util;

namespace Integrador_TEF
{
    static class Program
    {
        /// <summary>
        /// Shared by Main and the tick handlers, so every balloon comes from this one tray icon.
        /// </summary>
        static NotifyIcon notifyIcon = new NotifyIcon();
        private static Timer _timer = new Timer();

        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            // Discards stored settings, so an Empresa saved in an earlier run is not reused;
            // ProcessaArquivo reads the value that SalvarPedido stores during this run.
            Properties.Settings.Default.Reset();

            try
            {
                // If clearing fails, for example because a Req or Resp directory is missing, only
                // a balloon is shown and startup continues.
                TefUtil.LimparDiretorios();
            }
            catch (Exception e)
            {
                LaunchBalloonNotification(notifyIcon, "Integrador TEF",e.Message, ToolTipIcon.Error);
            }

            notifyIcon.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            notifyIcon.ContextMenu = new ContextMenu(new[]
                {
                    new MenuItem("Sair", (s, e) => { Application.Exit(); })
                }
            );
            notifyIcon.Visible = true;

            // Config and start WebApi
            var config = new System.Web.Http.SelfHost.HttpSelfHostConfiguration("http://localhost:8999");
            config.MapHttpAttributeRoutes();
            config.EnableCors(new System.Web.Http.Cors.EnableCorsAttribute(
                "http://localhost:8080,https://sim.vendor.example", "*", "*"));
            var server = new System.Web.Http.SelfHost.HttpSelfHostServer(config);
            // OpenAsync is not awaited, so Main goes on at once while the server opens in the
            // background.
            server.OpenAsync();


            LaunchBalloonNotification(notifyIcon, "Integrador TEF", "Aplicativo iniciado com sucesso!", ToolTipIcon.Info);

            // Ticks are raised by the message loop started at Application.Run, so they begin only
            // after that call. The HTTP call in ProcessaArquivo blocks on Result, so a slow tick
            // delays the next one rather than overlapping it.
            _timer.Interval = 1000;
            _timer.Tick += new EventHandler(timer1_Tick);
            _timer.Enabled = true;
            _timer.Start();

            // With no form, the loop runs until Application.Exit is called from the Sair menu item
            // or from the tick error handler.
            Application.Run();

            // Aponta se o aplicativo vai estar visível.
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// Mensagem balão de estado.
        /// </summary>
        /// <param name="ico"></param>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <param name="icon"></param>
        static void LaunchBalloonNotification(NotifyIcon ico, string title, string msg, ToolTipIcon icon)
        {
            // The balloon timeout is 10000 ms.
            ico.ShowBalloonTip(10000, title, msg, icon);
        }

        /// <summary>
        /// Realiza o processamento dos arquivos de confirmação do TEF.
        /// </summary>
        /// <param name="arquivo"></param>
        private static void ProcessaArquivo(FileInfo arquivo)
        {
            // Verifica os arquivos de resposta
            try
            {
               
                // Verifica se é o ARQUIVO DE RESPOSTA TEF
                if (arquivo.Name.ToLower().Equals("intpos.001"))
                {
                    // Le as propriedades do arquivo de resposta do TEF
                    var simClient = new Integrador_TEF.client.SimClient();

                    // The file is read twice: the raw text is sent unchanged to the sales system,
                    // and the lines are parsed into the dictionary.
                    String text = File.ReadAllText(arquivo.FullName);
                    Dictionary<string, string> propsReponse = new Dictionary<string, string>();
                    foreach (var prop in File.ReadAllLines(arquivo.FullName))
                    {
                        // The key is the text before the first '=' and the value is everything
                        // after it, both trimmed; for example, "030-000 = A = B" gives key
                        // "030-000" and value "A = B". A line without '=' (including an empty
                        // line) or a repeated key throws. The catch then shows the error and skips
                        // the delete, so the file is read again on the next tick.
                        propsReponse.Add(prop.Split('=')[0].Trim(), prop.Split(new[] { '=' }, 2)[1].Trim());
                    }


                    // Only "0" in 009-000 takes the success path; any other value shows the text
                    // of 030-000. A missing key throws and is reported by the catch.
                    if (propsReponse["009-000"] == "0")
                    {
                        // The Empresa value comes from the setting saved by SalvarPedido, and
                        // venda comes from field 001-000 of the response.
                        using (var responseMessage = simClient.EnviaConfirmacao(text, Properties.Settings.Default.Empresa, propsReponse["001-000"]))
                        {
                            if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                // On HTTP 200 a CNF request is written; on any other status an NCN
                                // request is written, in both cases after the response file is
                                // deleted.
                                arquivo.Delete();
                                TefUtil.EnviarConfirmacaoTef(propsReponse);
                                LaunchBalloonNotification(notifyIcon, "Integrador TEF",
                                    "Pagamento finalizado com sucesso!", ToolTipIcon.Info);
                            }
                            else
                            {
                                arquivo.Delete();
                                TefUtil.EnviarCancelamentoTef(propsReponse);
                            }
                        }
                    }
                    else
                    {
                        LaunchBalloonNotification(notifyIcon, "Erro ao processar a operação",
                            propsReponse["030-000"], ToolTipIcon.Error);
                    }
                }

                // Reached for every file passed in, including .sts files and unsuccessful
                // responses. FileInfo.Delete does not throw when the file is already gone.
                arquivo.Delete();

              

            }
            catch (Exception exception)
            {
                LaunchBalloonNotification(notifyIcon, "Erro ao ler arquivo",
                    exception.Message, ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// Timer comparar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void timer1_Tick(object sender, EventArgs e)
        {
            // Resolves to Tef_Dial\Resp or Client\Resp, depending on which directory
            // TefUtil.GetPath finds.
            DirectoryInfo d = new DirectoryInfo(TefUtil.GetRespPath());

            try
            {
                foreach (FileInfo fi in d.GetFiles())
                {

                    if (fi.Exists)
                    {
                        // The extension comparison is case-sensitive. Matching files other than
                        // intpos.001 are deleted by ProcessaArquivo without being read.
                        if (fi.Extension.Equals(".001") || fi.Extension.Equals(".sts"))
                        {
                            ProcessaArquivo(fi);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Only errors from listing the directory reach this handler, because
                // ProcessaArquivo catches its own errors; the handler stops polling and ends the
                // application.
                LaunchBalloonNotification(notifyIcon, "Integrador TEF",
                    ex.Message, ToolTipIcon.Error);
                _timer.Enabled = false;
                Application.Exit();
            }
        }
    }
}
