using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Integrador_TEF.Tests
{
    /// <summary>
    /// Runs the built program as its users do, `mono Integrador_TEF.exe` in a working directory
    /// that holds the exchange folders, and talks to it on http://localhost:8999.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        const string Api = "http://localhost:8999/tef/";
        static readonly HttpClient http = new HttpClient();
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Process program;

        // Under Mono a backslash is no separator: these are names in the working directory.
        string Req => Path.Combine(dir, @"C:\Client\Req");
        string Resp => Path.Combine(dir, @"C:\Client\Resp");
        string Request => Path.Combine(dir, @"C:\Client\Req\intpos.001");

        public ProgramTests()
        {
            Directory.CreateDirectory(Req);
            Directory.CreateDirectory(Resp);
        }

        void Start()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Integrador_TEF.exe");
            program = Process.Start(new ProcessStartInfo("mono", exe) { WorkingDirectory = dir, UseShellExecute = false });
            for (var tries = 0; ; tries++)
            {
                try
                {
                    http.GetAsync(Api + "teste").Wait();
                    return;
                }
                catch (AggregateException) when (tries < 100)
                {
                    Thread.Sleep(300);
                }
            }
        }

        HttpResponseMessage Post(string pedido)
        {
            return http.PostAsync(Api + "salvarPedido", new StringContent(pedido, Encoding.UTF8, "application/json")).Result;
        }

        public void Dispose()
        {
            program.Kill();
            program.WaitForExit();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StartEmptiesTheExchangeFolders()
        {
            File.WriteAllText(Path.Combine(Req, "intpos.001"), "000-000 = CRT");
            File.WriteAllText(Path.Combine(Resp, "intpos.sts"), "000-000 = CRT");
            Start();
            Assert.Empty(Directory.GetFiles(Req));
            Assert.Empty(Directory.GetFiles(Resp));
        }

        [Fact]
        public void TesteAnswers()
        {
            Start();
            Assert.Equal("\"Teste!\"", http.GetStringAsync(Api + "teste").Result);
        }

        [Fact]
        public void SalvarPedidoWritesTheCrtRequestAndRefusesALineBreak()
        {
            Start();
            var answer = Post("{\"Empresa\":\"7\",\"Venda\":\"1001\",\"Nota\":\"55\",\"Valor\":\"1500\",\"TipoCartao\":\"1\"}");
            Assert.Equal("\"Operação TEF iniciada com sucesso!\"", answer.Content.ReadAsStringAsync().Result);
            var crt = "000-000 = CRT\n001-000 = 1001\n002-000 = 55\n003-000 = 1500\n004-000 = 0\n731-000 = 1\n999-999 = 0\n";
            Assert.Equal(crt, File.ReadAllText(Request));

            answer = Post("{\"Empresa\":\"8\",\"Venda\":\"1002\\n000-000 = CNF\",\"Nota\":\"56\",\"Valor\":\"1\",\"TipoCartao\":\"1\"}");
            Assert.NotEqual(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal(crt, File.ReadAllText(Request));
        }
    }
}
