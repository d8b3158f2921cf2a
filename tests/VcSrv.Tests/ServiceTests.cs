using System;
using System.IO;
using System.Threading;
using SfaServer;
using SfaServices;
using Xunit;
namespace VcSrv.Tests
{
    // Drives Service1 as mono-service does, against the SFA server's stand-in on 127.0.0.1 and the
    // card's stand-in, played through its TVCDRV_LINES file.
    public class ServiceTests : IDisposable
    {
        private class TestService : Service1
        {
            public void Start()
            {
                OnStart(new string[0]);
            }
            public void Stop()
            {
                OnStop();
            }
        }

        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceLog.txt");
        private string dir;
        private string lines;
        private SfaStandIn sfa;
        private TestService service;

        public ServiceTests()
        {
            // A fresh directory per test keeps each test's card file and recordings apart from
            // every other test's.
            dir = Path.Combine(Path.GetTempPath(), "vcsrv-" + Guid.NewGuid().ToString("N"));
            lines = Path.Combine(dir, "lines.txt");
            sfa = new SfaStandIn("http://127.0.0.1:8766/SFA/", Path.Combine(dir, "rec"), 3);
            sfa.Start();
            // Both channels start idle. The two lines are what Start reports as "systemState
            // rows=2".
            File.WriteAllText(lines, "0\n0\n");
            Environment.SetEnvironmentVariable("TVCDRV_LINES", lines);
            // Clearing the log means Log() shows only what this test's service wrote.
            File.Delete(LogPath);
            service = new TestService();
        }

        public void Dispose()
        {
            service.Stop();
            sfa.Stop();
            Directory.Delete(dir, true);
        }

        // Sets the first channel's line of the card file.
        private void Play(string line)
        {
            // The second channel stays at "0", so only channel 0 changes.
            File.WriteAllText(lines, line + "\n0\n");
        }

        private string Log()
        {
            return File.Exists(LogPath) ? File.ReadAllText(LogPath) : "";
        }

        private int Requests(string text)
        {
            int n = 0;
            lock (sfa)
            {
                foreach (string r in sfa.Requests)
                {
                    if (r.Contains(text))
                    {
                        n++;
                    }
                }
            }
            return n;
        }

        // Waits, at most 10 s, for the SFA stand-in to have had count requests that contain text.
        private void WaitFor(string text, int count)
        {
            // 100 tries of 100 ms each give the 10 s limit.
            for (int i = 0; i < 100 && Requests(text) < count; i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(Requests(text) >= count, "no " + text);
        }

        [Fact]
        public void StartReportsTheChannelsAndSetsTheCard()
        {
            service.Start();
            Assert.Equal(1, Requests("getPath"));
            Assert.Equal(1, Requests("systemState rows=2"));
            Assert.Equal(1, Requests("getLingMinDu"));
            Assert.Contains("硬件启动成功...", Log());
        }

        [Fact]
        public void CallIsReportedRecordedAndClosed()
        {
            service.Start();
            Play("1 13800138000");
            WaitFor("addPhone channel=0 state=1", 1);
            Play("2 13800138000 12#");
            WaitFor("addPhone channel=0 state=2", 1);
            // The call stays answered for over a second, which the RecTime >= 1 check below relies
            // on.
            Thread.Sleep(1200);
            Play("3 13800138000 12#");
            WaitFor("updatePhoneType", 1);
            lock (sfa)
            {
                Call c = Assert.Single(sfa.Calls);
                Assert.True(c.Answered && c.Closed);
                Assert.Equal("13800138000", c.CallerId);
                Assert.Equal("12", c.Dtmf);
                Assert.True(File.Exists(Path.Combine(Path.Combine(dir, "rec"), c.RecFile)), c.RecFile);
                Assert.True(c.RecTime >= 1 && c.RecSize >= 8000);
            }
        }

        [Fact]
        public void DataSyncLogsTheReply()
        {
            service.Start();
            WaitFor("GetData group=GROUP_ID", 1);
            // This waits at most 5 s (50 × 100 ms) for the sync reply to be logged.
            for (int i = 0; i < 50 && !Log().Contains("自动同步服务:"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("自动同步服务:sync success", Log());
        }

        [Fact]
        public void StopIsLogged()
        {
            service.Start();
            service.Stop();
            Assert.Contains("硬件已停止", Log());
        }

        // The faults and branches that the jobs rest on.
        [Fact]
        public void StartWithoutCardLogsFailureOnly()
        {
            // The file does not exist, so the card fails to initialise.
            Environment.SetEnvironmentVariable("TVCDRV_LINES", Path.Combine(dir, "none.txt"));
            service.Start();
            Assert.Contains("硬件启动失败...初始化硬件失败", Log());
            Assert.DoesNotContain("硬件启动成功", Log());
        }

        [Fact]
        public void MissedCallIsClosedOnceAndNextRingOpensNewCall()
        {
            service.Start();
            Play("1 555");
            WaitFor("addPhone channel=0 state=1", 1);
            Play("3 555");
            WaitFor("updatePhoneType callId=1", 1);
            Thread.Sleep(500);
            Play("0");
            // The count is 2, so an earlier idle report for channel 0 does not satisfy the wait.
            WaitFor("updateSystemType channel=0 state=0", 2);
            Play("1 556");
            WaitFor("addPhone channel=0 state=1", 2);
            lock (sfa)
            {
                // A single close shows that going idle did not close the missed call a second
                // time.
                Assert.Equal(1, Requests("updatePhoneType"));
                Assert.Equal(2, sfa.Calls.Count);
                Assert.True(sfa.Calls[0].Closed);
                Assert.Equal(0, sfa.Calls[0].RecTime + sfa.Calls[0].RecSize);
                Assert.Equal("556", sfa.Calls[1].CallerId);
            }
        }

        [Fact]
        public void LongCallerIdComesThroughWhole()
        {
            string id = "12345678901234567890123456789012";
            service.Start();
            Play("1 " + id);
            WaitFor("addPhone channel=0 state=1", 1);
            lock (sfa)
            {
                Assert.Equal(id, sfa.Calls[0].CallerId);
            }
        }
    }
}
