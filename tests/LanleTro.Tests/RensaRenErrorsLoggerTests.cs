/*
 * Tests rensaRen.ErrorsLogger against the shared ServerFixture. The first test logs an exception
 * that wraps another, then checks that the log text holds both messages and the inner-exception
 * marker. The second test serves mail settings that point at a local TCP listener acting as an
 * SMTP server. That server offers STARTTLS but refuses it, and the test checks that SendLog never
 * goes on to AUTH or MAIL. The GlobalState collection makes xUnit run these tests one after
 * another with other tests of that collection, since the logger's state is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using rensaRen;
using rensaRen.Web.Dto;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// rensaRen.ErrorsLogger gathering exceptions into its log (static state) and sending it by mail.
    /// </summary>
    [Collection("GlobalState")]
    public class RensaRenErrorsLoggerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public RensaRenErrorsLoggerTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void GathersExceptionWithInnerExceptionsIntoLog()
        {
            ErrorsLogger.AddExceptionToLog(new InvalidOperationException("Outer failure", new ArgumentException("Inner failure")));

            var log = ErrorsLogger.GetLog();
            Assert.Contains("Outer failure", log);
            Assert.Contains("== Inner Exception ==", log);
            Assert.Contains("Inner failure", log);
        }

        [Fact]
        public async Task SendLog_AsksForTlsBeforeCredentialsOrLog()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the mail settings.
            var smtpServer = new TcpListener(IPAddress.Loopback, 0);
            smtpServer.Start();
            _server.WriteJson("emailsettings.json", new EmailSettingsDto
            {
                Address = "errors@lanletro.example",
                Host = "127.0.0.1",
                Port = ((IPEndPoint)smtpServer.LocalEndpoint).Port,
                UserName = "user",
                Password = "password"
            });
            var commands = new List<string>();
            var session = Task.Run(async () =>
            {
                using (var client = await smtpServer.AcceptTcpClientAsync())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // A server that offers TLS and authentication but has no certificate
                    await writer.WriteLineAsync("220 smtp.lanletro.example");
                    string command;
                    // Records each command until QUIT or end of stream. Any command other than
                    // EHLO and STARTTLS gets a 530 answer, so nothing can get past the refused
                    // TLS.
                    while ((command = await reader.ReadLineAsync()) != null && command != "QUIT")
                    {
                        commands.Add(command);
                        if (command.StartsWith("EHLO"))
                            await writer.WriteLineAsync("250-smtp.lanletro.example\r\n250-STARTTLS\r\n250 AUTH LOGIN PLAIN");
                        else if (command == "STARTTLS")
                            await writer.WriteLineAsync("454 TLS not available");
                        else
                            await writer.WriteLineAsync("530 Must issue a STARTTLS command first");
                    }
                }
            });

            ErrorsLogger.AddExceptionToLog(new InvalidOperationException("Failure to report"));
            await ErrorsLogger.SendLog();
            smtpServer.Stop();

            // Waits at most 10 seconds for the fake session to end. If the delay finishes first,
            // Assert.Same fails.
            Assert.Same(session, await Task.WhenAny(session, Task.Delay(10000)));
            // Index 0 is the client's greeting, so STARTTLS at index 1 means TLS was asked for
            // before anything else.
            Assert.Equal("STARTTLS", commands[1]);
            Assert.DoesNotContain(commands, c => c.StartsWith("AUTH") || c.StartsWith("MAIL"));
        }
    }
}
