/*
 * Runs the built program under mono in a fresh temporary working directory and checks it from
 * outside, through its HTTP API and through files dropped in or read from the exchange folders.
 * Each test's constructor makes the folders and rewrites the program's .config in place so that
 * SimUrl points at localhost:8998. Some tests open an HttpListener there to play the sales system.
 * Start launches the program and polls until it answers, and Dispose kills it and deletes the
 * directory. Tests run one at a time because they all share the same ports, the same .config file
 * and the same fixed file names.
 */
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
        const string Sales = "http://localhost:8998/";
        const string Pedido = "{\"Empresa\":\"7\",\"Venda\":\"1001\",\"Nota\":\"55\",\"Valor\":\"1500\",\"TipoCartao\":\"1\"}";
        const string Approved = "000-000 = CRT\n001-000 = 1001\n002-000 = 55\n003-000 = 1500\n009-000 = 0\n010-000 = REDE\n012-000 = 42\n027-000 = FIN=1\n030-000 = Aprovada\n999-999 = 0\n";
        /// <summary>
        /// The executable sits beside the test assembly, so every test rewrites the same .config
        /// file next to it.
        /// </summary>
        static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Integrador_TEF.exe");
        static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own random directory, which
        /// also serves as the program's working directory.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Process program;

        // Under Mono a backslash is no separator: these are names in the working directory.
        string Req => Path.Combine(dir, @"C:\Client\Req");
        string Resp => Path.Combine(dir, @"C:\Client\Resp");
        /// <summary>
        /// This is the request file the program writes for the terminal, and every assertion about
        /// outgoing requests reads it.
        /// </summary>
        string Request => Path.Combine(dir, @"C:\Client\Req\intpos.001");

        public ProgramTests()
        {
            Directory.CreateDirectory(Req);
            Directory.CreateDirectory(Resp);
            // The test's own listener plays the sales system.
            File.WriteAllText(exe + ".config", File.ReadAllText(exe + ".config").Replace("https://sim.vendor.example/", Sales));
        }

        void Launch()
        {
            // With UseShellExecute off, WorkingDirectory sets the program's own current directory,
            // so its backslashed folder names land inside dir.
            program = Process.Start(new ProcessStartInfo("mono", exe) { WorkingDirectory = dir, UseShellExecute = false });
        }

        void Start()
        {
            Launch();
            // Only a failed connection throws here, and any HTTP status counts as ready. The loop
            // allows 100 tries 300 ms apart; after that the filter turns false and the
            // AggregateException fails the test.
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

        void Reply(string name, string text)
        {
            // The file is written outside Resp and then moved, so it appears in the watched folder
            // whole rather than half-written.
            File.WriteAllText(Path.Combine(dir, name), text);
            File.Move(Path.Combine(dir, name), Path.Combine(Resp, name));
        }

        static void Until(Func<bool> done)
        {
            // The loop polls up to 100 times, 100 ms apart, and treats an IOException from a file
            // in use as not done yet. The last done() call reports the final state, and an
            // exception from it fails the test.
            for (var tries = 0; tries < 100; tries++)
            {
                try
                {
                    if (done()) return;
                }
                catch (IOException)
                {
                }
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            if (!program.HasExited) program.Kill();
            // Waiting for exit first releases the directory so that the recursive delete can
            // succeed.
            program.WaitForExit();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StartEmptiesTheExchangeFolders()
        {
            // These leftover files in both folders must be gone once the program answers.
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
            var answer = Post(Pedido);
            Assert.Equal("\"Operação TEF iniciada com sucesso!\"", answer.Content.ReadAsStringAsync().Result);
            // Venda 1001, Nota 55 and Valor 1500 become fields 001 to 003, and TipoCartao 1
            // becomes 731. Empresa 7 appears nowhere in the file.
            var crt = "000-000 = CRT\n001-000 = 1001\n002-000 = 55\n003-000 = 1500\n004-000 = 0\n731-000 = 1\n999-999 = 0\n";
            Assert.Equal(crt, File.ReadAllText(Request));

            // A line break inside Venda would inject a CNF line. It must get a non-OK status and
            // leave the first request untouched.
            answer = Post("{\"Empresa\":\"8\",\"Venda\":\"1002\\n000-000 = CNF\",\"Nota\":\"56\",\"Valor\":\"1\",\"TipoCartao\":\"1\"}");
            Assert.NotEqual(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal(crt, File.ReadAllText(Request));
        }

        [Theory]
        [InlineData(HttpStatusCode.OK, "CNF")]
        [InlineData(HttpStatusCode.InternalServerError, "NCN")]
        public void ApprovedReplyIsPostedToTheSalesSystemThenConfirmedOrUndone(HttpStatusCode answer, string request)
        {
            Start();
            Post(Pedido);
            using (var salesSystem = new HttpListener())
            {
                salesSystem.Prefixes.Add(Sales);
                salesSystem.Start();
                var confirmation = salesSystem.GetContextAsync();
                Reply("intpos.001", Approved);
                Assert.True(confirmation.Wait(10000));
                var context = confirmation.Result;
                // empresa=7 can only come from the earlier Pedido, because the reply file has no
                // company field.
                Assert.Equal("/rest/integracaoTef/confirmacao?empresa=7&venda=1001", context.Request.Url.PathAndQuery);
                Assert.Equal(Approved, new StreamReader(context.Request.InputStream).ReadToEnd());
                // The theory's status steers the outcome: 200 must yield a CNF request and 500 an
                // NCN one.
                context.Response.StatusCode = (int)answer;
                context.Response.Close();
            }
            // The program rewrites intpos.001 only after this listener has answered, hence the
            // polling.
            Until(() => File.ReadAllText(Request).StartsWith("000-000 = " + request));
            Assert.False(File.Exists(Path.Combine(Resp, "intpos.001")));
            // The follow-up keeps fields 001, 002, 010, 012 and 027 from the reply and drops 003,
            // 009 and 030.
            Assert.Equal("000-000 = " + request + "\n001-000 = 1001\n002-000 = 55\n010-000 = REDE\n012-000 = 42\n027-000 = FIN=1\n999-999 = 0\n", File.ReadAllText(Request));
        }

        [Fact]
        public void DeclinedReplyGoesAndWritesNoRequest()
        {
            Start();
            // Changing 009-000 from 0 to 5 declines the reply, which must then be deleted without
            // any request being written.
            Reply("intpos.001", Approved.Replace("009-000 = 0", "009-000 = 5"));
            Until(() => !File.Exists(Path.Combine(Resp, "intpos.001")));
            Assert.False(File.Exists(Request));
        }

        [Fact]
        public void StatusFileGoesAndAReplyThatCannotBeParsedStays()
        {
            Start();
            // The second line has no equals sign, so this reply cannot be parsed.
            Reply("intpos.001", "000-000 = CRT\nsem sinal de igual\n");
            Reply("intpos.sts", "000-000 = CRT\n999-999 = 0\n");
            Until(() => !File.Exists(Path.Combine(Resp, "intpos.sts")));
            // The pause gives the program time to reach the bad reply, which must still be there
            // afterwards.
            Thread.Sleep(1500);
            Assert.True(File.Exists(Path.Combine(Resp, "intpos.001")));
        }

        [Fact]
        public void TefDialWinsOverClient()
        {
            // These folders exist before launch, so the program must choose Tef_Dial over Client.
            foreach (var folder in new[] { @"C:\Tef_Dial\", @"C:\Tef_Dial\Req", @"C:\Tef_Dial\Resp" })
                Directory.CreateDirectory(Path.Combine(dir, folder));
            Start();
            Post(Pedido);
            Assert.True(File.Exists(Path.Combine(dir, @"C:\Tef_Dial\Req\intpos.001")));
            Assert.False(File.Exists(Request));
        }

        [Fact]
        public void NoReplyFolderEndsTheProgram()
        {
            // Without the Resp folder the program must stop by itself within 30 seconds.
            Directory.Delete(Resp);
            Launch();
            Assert.True(program.WaitForExit(30000));
        }
    }
}
