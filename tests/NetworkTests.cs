/*
 * Runs BraveTec's network calls against real local endpoints. The mail test starts an aiosmtpd
 * server on a free loopback port and waits until it accepts connections. It sends one message with
 * no recipients and one with two, then reads what the server printed. The server test builds
 * AsyncServer on a worker thread, fetches a URL on port 8081, and checks both the reply and the
 * raised event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BraveTec
{
    public class NetworkTests
    {
        [Fact]
        public void SendMailDeliversToEveryRecipientWithTheAttachment()
        {
            // Port 0 makes the system choose a free port; stopping the listener frees it again for
            // aiosmtpd to bind.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // -n keeps aiosmtpd from switching user, and -l sets the address and port it listens
            // on.
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/aiosmtpd", "-n -l 127.0.0.1:" + port);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Unbuffered Python output sends each printed message straight into the redirected
            // pipe.
            info.EnvironmentVariables["PYTHONUNBUFFERED"] = "1";
            using (Process smtpd = Process.Start(info))
            {
                // Polls up to 100 times, 100 ms apart, so about ten seconds for the server to
                // start listening.
                for (int i = 0; i < 100 && !Accepts(port); i++)
                {
                    Thread.Sleep(100);
                }
                string attachment = Path.Combine(Path.GetTempPath(), "invoice.txt");
                File.WriteAllText(attachment, "amount due");
                string para = "127.0.0.1$sender@example.com$" + port + "$$$N";
                IBraveTec mail = new BraveTec();
                // With an empty recipient list nothing should be delivered, which the final
                // DoesNotContain("Nobody") confirms.
                mail.SendMail(para, "", "Nobody", "none", attachment);
                // Two recipients separated by ";" must both show up in the server's output.
                mail.SendMail(para, "a@example.com;b@example.com", "Invoice", "Please find it attached.", attachment);

                // aiosmtpd prints a message before it accepts it, so all is in the pipe once SendMail returns.
                smtpd.Kill();
                string message = smtpd.StandardOutput.ReadToEnd();
                Assert.Contains("a@example.com", message);
                Assert.Contains("b@example.com", message);
                Assert.Contains("Subject: Invoice", message);
                Assert.Contains("Please find it attached.", message);
                Assert.Contains("invoice.txt", message);
                Assert.DoesNotContain("Nobody", message);
            }
        }

        /// <summary>
        /// A successful TCP connect shows the server is listening; a refused one surfaces as
        /// SocketException and gives false.
        /// </summary>
        private static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void AsyncServerEchoesTheUrlAndRaisesIt()
        {
            // Construction runs on a task so a constructor that never returns fails the test after
            // ten seconds instead of hanging it.
            Task<AsyncServer> start = Task.Run(() => new AsyncServer());
            Assert.True(start.Wait(10000), "the constructor returns");
            string seen = null;
            start.Result.httpe += (sender, e) => seen = e.Data;
            string body = new WebClient().DownloadString("http://localhost:8081/orders?id=7&sort=name");
            // The reply echoes path and query HTML-encoded, so "&" becomes "&amp;", while the
            // event below carries the raw text.
            Assert.Equal("<HTML><BODY>/orders?id=7&amp;sort=name</BODY></HTML>", body);
            Assert.Equal("/orders?id=7&sort=name", seen);
        }
    }
}
