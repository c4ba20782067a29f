/*
 * Sends mail end to end through a local SMTP server started once per test class, and also tests
 * listener dispatch, notifications and message tokenizing. A mail is first queued in tb_mail, then
 * sent by CSendMailThread, which updates its sent_status_id. Tests read that row back by subject
 * and look for the subject in the files the server writes. Each test uses a fresh subject, since
 * all tests in the class share the server and its mail folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Alnovo.Common;
using Alnovo.Messaging;
using Alnovo.Messaging.Notification;
using Xunit;

namespace Alnovo.Tests
{
    /// <summary>
    /// Debian's aiosmtpd on the port of the test config, writing each mail it receives to a
    /// maildir.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly System.Diagnostics.Process _process;
        public readonly string MailDir = Path.Combine(TestDb.Dir, "maildir_" + Guid.NewGuid().ToString("N"));

        public SmtpServer()
        {
            // The port is read from the test config with the same key that CMessagingFuncs
            // defines.
            string port = CFuncs.ReadConfig(CMessagingFuncs.SMTP_PORT);
            _process = System.Diagnostics.Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + MailDir) { UseShellExecute = false });
            // Polls up to 100 times at 100 ms and returns as soon as a connection succeeds; if
            // none does, the constructor still returns and the tests fail later.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port.ToInt())) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public List<string> Mails()
        {
            string dir = Path.Combine(MailDir, "new");
            // Each file in the new subfolder is a received mail; before the first mail arrives the
            // folder may not exist, so an empty list is returned.
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).ToList() : new List<string>();
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one SmtpServer for all tests in this class and dispose it
    /// after the last one.
    /// </summary>
    public class MessagingTests : IClassFixture<SmtpServer>
    {
        private readonly SmtpServer _smtp;

        public MessagingTests(SmtpServer smtp)
        {
            TestDb.Ensure();
            _smtp = smtp;
        }

        private static string Subject() { return "s" + Guid.NewGuid().ToString("N"); }

        private static DataRow MailRow(string subject)
        {
            return TestDb.GetTable("select * from tb_mail where subject=@v", subject).Rows[0];
        }

        [Fact]
        public void M1_M2_a_queued_mail_goes_out_with_its_cc_and_attachment()
        {
            string subject = Subject();
            string att = Path.Combine(TestDb.Dir, subject + ".txt");
            File.WriteAllText(att, "attached text");
            var mail = new CMail();
            mail.CreateMsg("to1@example.test", "cc1@example.test", subject, "line1\nline2", "");
            mail.AttachFile(att);
            Guid id = CMail.SaveNew(mail);
            Assert.NotEqual(Guid.Empty, id);
            var row = MailRow(subject);
            Assert.Equal("cc1@example.test", row["cc_to_email"]);
            Assert.Equal(att, row["attach_file"]);
            // The mail is saved but not yet sent, so its status is 0 until the queue is processed.
            Assert.Equal(0, row["sent_status_id"].ToInt());

            // Processes the whole queue, so mail queued by other tests may go out in the same
            // pass.
            CSendMailThread.SendAllMailInQueue2(false);

            Assert.Equal(CMail.CONST_SENT_STATUS.sent, MailRow(subject)["sent_status_id"].ToInt());
            string received = _smtp.Mails().Single(m => m.Contains(subject));
            Assert.Contains("Cc: cc1@example.test", received);
            Assert.Contains("line1<br>line2", received);
            Assert.Contains("filename=" + subject + ".txt", received);
        }

        [Fact]
        public void M2_a_failing_mail_is_retried_until_its_count_runs_out()
        {
            string subject = Subject();
            new CMail().Save("to2@example.test", subject, "body");
            // These settings, stored as an application variable, take the place of the configured
            // server for the queue sender; sending through them fails.
            var down = new CSendMail { SmtpServerName = "127.0.0.1", SmtpServerPort = 9, Uid = "app@example.test", Pwd = "" };
            CAppVar.SetAppVar(CConst.SMTP_SETTINGS, down);
            try
            {
                var seen = new List<int>();
                for (int i = 0; i < 6; i++)
                {
                    CSendMailThread.SendAllMailInQueue2(false);
                    seen.Add(MailRow(subject)["sent_status_id"].ToInt());
                }
                // The first pass sets fail; later passes move the status to 3, 4, then 5, where it
                // stays, so retries stop once the count runs out.
                Assert.Equal(new[] { CMail.CONST_SENT_STATUS.fail, 3, 4, 5, 5, 5 }, seen);
            }
            finally
            {
                // Removed in finally so later tests send through the configured server again.
                CAppVar.RemoveAppVar(CConst.SMTP_SETTINGS);
            }
        }

        [Fact]
        public void M3_a_mail_is_sent_at_once()
        {
            string subject = Subject();
            using (var sender = new CSendMail())
            {
                CMessagingFuncs.ReadSmtpSettings(sender);
                sender.SendMail("app@example.test", "direct@example.test", subject, "now");
            }
            var mail = new CMail();
            mail.CreateMsg("pool@example.test", subject + "p", "p");
            mail.MailGuid = CMail.SaveNew(mail);
            CSendMailThread.SendMailByThreadPool(mail);
            // The thread-pool send does not wait, so the status is polled for up to about five
            // seconds.
            for (int i = 0; i < 50 && MailRow(subject + "p")["sent_status_id"].ToInt() != CMail.CONST_SENT_STATUS.sent; i++) Thread.Sleep(100);
            Assert.Equal(CMail.CONST_SENT_STATUS.sent, MailRow(subject + "p")["sent_status_id"].ToInt());
            // The subject plus p still contains the subject, so this counts both the direct mail
            // and the pooled one.
            Assert.Equal(2, _smtp.Mails().Count(m => m.Contains(subject)));
        }

        [Fact]
        public void M4_listeners_get_the_messages_they_filter_for()
        {
            var lm = new CListenerManager("test");
            var got = new List<string>();
            // Three signals: the unfiltered listener gets both messages, and the listener for
            // command 5 gets one.
            var done = new CountdownEvent(3);
            lm.AddListener(new CListenerInfo(p => { lock (got) got.Add("all:" + p.CmdID); done.Signal(); }));
            lm.AddListener(new CListenerInfo(p => { lock (got) got.Add("only5:" + p.CmdID); done.Signal(); }, new List<int> { 5 }));
            // For command 6, only the listener without a filter matches.
            Assert.Single(lm.FindListener(6, Guid.Empty));
            lm.DispatchMsgToListnerAsync(new CListenerParam { CmdID = 5 });
            lm.DispatchMsgToListnerAsync(new CListenerParam { CmdID = 6 });
            Assert.True(done.Wait(5000));
            // Dispatch is asynchronous and its order unknown, so the results are sorted before
            // comparing.
            lock (got) Assert.Equal(new[] { "all:5", "all:6", "only5:5" }, got.OrderBy(s => s));

#pragma warning disable 618
            using (var n = new CNotification())
            {
                var data = new List<string>();
                n.Add("evt", null, o => { lock (data) data.Add(((CNotification.CData)o).data.ToStr()); });
                // With false as the last argument, the handler has run by the time Send returns,
                // as the assert right after it requires.
                n.Send("evt", "hello", false);
                Assert.Equal(new[] { "hello" }, data);
            }
#pragma warning restore 618

            var tok = new CMsgTokenizer { MsgHeader = "#" };
            var msgs = new List<string>();
            tok.OnFoundMsg += m => msgs.Add(m);
            // Text before the first header is dropped, and a message is emitted only when the next
            // header arrives, so #b waits for the 2 of the second chunk and #c stays in the
            // buffer.
            tok.Append("junk#a1#b");
            tok.Append("2#c");
            Assert.Equal(new[] { "#a1", "#b2" }, msgs);
            Assert.Equal("#c", tok.GetBuffer());
        }
    }
}
