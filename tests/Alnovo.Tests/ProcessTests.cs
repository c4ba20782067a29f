/*
 * Tests the worker classes: a thread pool, a single-thread queue, a run-once guard and runtime
 * statistics. Schedules have their next run time computed against a fixed clock, are parsed from
 * XML, and are stored for a report. Log entries are written to tb_log and to a daily text file.
 * Each schedule test hooks OnGetCurrentDateTime to return _now, so results do not depend on the
 * real time. Worker results are awaited by bounded polling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Alnovo.Common;
using Alnovo.DB.DataLib;
using Alnovo.Process;
using Alnovo.Schedule;
using Alnovo.Schedule.Data;
using Alnovo.Threading;
using Xunit;

namespace Alnovo.Tests
{
    /// <summary>
    /// Thread pools and queues (T1, T2), schedules (S1) and logs (L1).
    /// </summary>
    public class ProcessTests
    {
        public ProcessTests() { TestDb.Ensure(); }

        [Fact]
        public void T1_T2_a_pool_runs_every_item_and_counts_them()
        {
            // Three worker threads share 20 items. Each item signals the countdown, so Wait
            // returns once every item has run.
            var pool = new CThreadPool("test pool", 3);
            int done = 0;
            var all = new CountdownEvent(20);
            for (int i = 0; i < 20; i++)
            {
                pool.Add(new CCallBackItem(o => { Thread.Sleep(5); Interlocked.Increment(ref done); all.Signal(); }));
            }
            Assert.True(all.Wait(10000));
            Assert.Equal(20, done);
            // Statistics may be updated just after an item's callback returns, so this polls for
            // up to about 5 seconds.
            for (int i = 0; i < 100 && !pool.DumpStatistics().Contains("Total items processed: 20"); i++) Thread.Sleep(50);
            Assert.Contains("Total items processed: 20", pool.DumpStatistics());
            pool.Stop();
            pool.Dispose();

            var got = new List<string>();
            // Items run one at a time on the queue's thread. "c" sleeps 300 ms, so the thread is
            // still busy when Stop and "d" arrive.
            var q = new CThreadQueue<string>(s => { if (s == "c") Thread.Sleep(300); lock (got) got.Add(s); }, "test queue");
            q.Add("a");
            q.Add("b");
            for (int i = 0; i < 100 && got.Count < 2; i++) Thread.Sleep(20);
            q.Stop();
            Assert.Equal(new[] { "a", "b" }, got);
            // An item added after Stop, while the thread is still busy, is processed too.
            q.Add("c");
            // The pause lets the thread pick up "c" and start its sleep before Stop is called.
            Thread.Sleep(100);
            q.Stop();
            q.Add("d");
            for (int i = 0; i < 100 && got.Count < 4; i++) Thread.Sleep(20);
            Assert.Equal(new[] { "a", "b", "c", "d" }, got);

            var once = new CRunOnceConcurrently();
            int runs = 0;
            // Four threads call Execute at once. The 200 ms body keeps the first call running
            // while the others arrive, so a count of 1 shows the others did not run it.
            var threads = Enumerable.Range(0, 4).Select(i => new Thread(() => once.Execute(() => { Interlocked.Increment(ref runs); Thread.Sleep(200); }))).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Equal(1, runs);

            var stat = new CProcessRuntimeStatistic();
            var item = stat.NewProcessStart();
            stat.ProcessCompleted(item.id, CProcessRuntimeStatisticItem.StatusEnum.COMPLETED);
            Assert.Equal(1, stat.TotalItemProcessed);
            Assert.Contains("Total items processed: 1", stat.DumpStatistics());
        }

        // Wednesday, 9 Dec 2026, 10:00.
        private static readonly DateTime _now = new DateTime(2026, 12, 9, 10, 0, 0);

        /// <summary>
        /// Each call adds a handler to a freshly created schedule, seeds its next time with start,
        /// and returns the time computed from that seed and the pinned clock.
        /// </summary>
        private static DateTime Next(CSchedule s, DateTime start)
        {
            s.OnGetCurrentDateTime += () => _now;
            s.SetNextProcessTime(start);
            return s.UpdateNextProcessTime();
        }

        [Fact]
        public void S1_next_run_times_of_each_schedule_type()
        {
            // Now is Wednesday 10:00, and the next run is 15 minutes later.
            Assert.Equal(_now.AddMinutes(15), Next(CSchedule.CreateMinuteSchedule(15, DateTime.MinValue, DateTime.MinValue), _now));
            // A next time left far behind restarts from now.
            Assert.Equal(_now.AddHours(2), Next(CSchedule.CreateHourlySchedule(2, DateTime.MinValue, DateTime.MinValue), _now.AddHours(-5)));
            // Past stop_at, the run moves to the next day at run_at.
            Assert.Equal(new DateTime(2026, 12, 10, 8, 0, 0), Next(CSchedule.CreateDailySchedule(IntervalTypeEnum.HOUR, 3, CTime.ToTime("08:00"), CTime.ToTime("12:00")), _now));
            // Before run_at, the run waits for run_at.
            Assert.Equal(new DateTime(2026, 12, 9, 11, 0, 0), Next(CSchedule.CreateDailySchedule(IntervalTypeEnum.MINUTE, 5, CTime.ToTime("11:00"), DateTime.MinValue), _now));
            // The allowed days are Sunday and Friday. From Wednesday the next is Friday, two days
            // on. With no run_at the time is midnight.
            Assert.Equal(new DateTime(2026, 12, 11), Next(CSchedule.CreateWeeklySchedule(IntervalTypeEnum.UNKNOWN, 0, "sun;fri", DateTime.MinValue, DateTime.MinValue), _now));
            // Monday and Tuesday this week are already past, so the run falls on the following
            // Monday.
            Assert.Equal(new DateTime(2026, 12, 14), Next(CSchedule.CreateWeeklySchedule(IntervalTypeEnum.UNKNOWN, 0, "mon;tue", DateTime.MinValue, DateTime.MinValue), _now));
            // On a later day, run_at and stop_at apply to that day.
            Assert.Equal(new DateTime(2026, 12, 11, 9, 0, 0), Next(CSchedule.CreateWeeklySchedule(IntervalTypeEnum.UNKNOWN, 0, "sun;fri", CTime.ToTime("09:00"), DateTime.MinValue), _now));
            // A stop_at of 17:00 does not move a 09:00 start on the chosen day.
            Assert.Equal(new DateTime(2026, 12, 11, 9, 0, 0), Next(CSchedule.CreateWeeklySchedule(IntervalTypeEnum.UNKNOWN, 0, "sun;fri", CTime.ToTime("09:00"), CTime.ToTime("17:00")), _now));
            // Days 5 and 20 of the month. From the 9th, the 20th is next.
            Assert.Equal(new DateTime(2026, 12, 20), Next(CSchedule.CreateMonthlySchedule(IntervalTypeEnum.UNKNOWN, 0, "5;20", DateTime.MinValue, DateTime.MinValue), _now));
            // Days 2 and 5 are both past this month, so the run moves to the 2nd of the next
            // month.
            Assert.Equal(new DateTime(2027, 1, 2), Next(CSchedule.CreateMonthlySchedule(IntervalTypeEnum.UNKNOWN, 0, "2;5", DateTime.MinValue, DateTime.MinValue), _now));
        }

        [Fact]
        public void S1_schedules_are_read_from_xml_and_saved_for_a_report()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<schedule schedule_id='A1' schedule_type='w' interval_type='h' interval='2' run_at='0800' stop_at='1700' repeat_on='mon;fri'/>");
            // The XML letters are mapped to enum values ('w' to WEEKLY, 'h' to HOUR). The id is
            // lowercased, and stop_at '1700' becomes 17:00.
            var s = CSchedule.ParseXmlNodeAttribute(doc.DocumentElement.Attributes);
            Assert.Equal("a1", s.ScheduleId);
            Assert.Equal(ScheduleTypeEnum.WEEKLY, s.ScheduleType);
            Assert.Equal(IntervalTypeEnum.HOUR, s.IntervalType);
            Assert.Equal(new TimeSpan(17, 0, 0), s.StopAt.TimeOfDay);

            // A random report id keeps this row apart from rows left by earlier runs.
            int rpt_id = new Random().Next(1000, 1000000);
            using (var ad = new CAdapter())
            {
                ad.Insert(new CRpt_Schedule { rpt_id = rpt_id, schedule_type_id = (int)ScheduleTypeEnum.DAILY, interval_type_id = (int)IntervalTypeEnum.RUN_ONCE, run_at = "07:30" });
            }
            var rs = CSchedule.GetScheduleForReport(rpt_id);
            ((ISchedule)rs).OnGetCurrentDateTime += () => _now;
            // 07:30 today is past the pinned 10:00, so the next run is 07:30 the next day. Passing
            // true stores it, and the fresh read on the next line sees that value.
            Assert.Equal(new DateTime(2026, 12, 10, 7, 30, 0), CSchedule.SaveNextSchedule(rs, SaveNextScheduleEnum.FORWARD, true));
            Assert.Equal(new DateTime(2026, 12, 10, 7, 30, 0), CSchedule.GetScheduleForReport(rpt_id).next_process_time);
        }

        [Fact]
        public void L1_log_rows_and_the_text_file_fallback()
        {
            string tag = Guid.NewGuid().ToString("N");
            bool async_mode = CLogEx.RunInAsyncMode;
            // Synchronous mode writes the rows before the query below. The previous mode is
            // restored in finally because the setting is static.
            CLogEx.RunInAsyncMode = false;
            try
            {
                CLogEx.AppendError("err " + tag);
                CLogEx.AppendWarning("warn " + tag);
                CLogEx.AppendAuditLog("audit " + tag);
            }
            finally
            {
                CLogEx.RunInAsyncMode = async_mode;
            }
            // The tag is matched as the end of msg, so each message may carry text before it.
            var rows = TestDb.GetTable("select log_type_id, remarks from tb_log where msg like @v order by log_id", "%" + tag).Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { CLogType.Error, CLogType.Warning, CLogType.AuditLog }, rows.Select(r => r[0].ToInt()));
            // Remarks begin with the calling class and method, joined by "=>".
            Assert.StartsWith("ProcessTests.L1_log_rows_and_the_text_file_fallback=>", rows[0][1].ToStr());

            Assert.Equal(0, CLog.LogMsgToTextFile("text " + tag, false));
            // The daily text file is named "sys_" plus today's date in the FmtToSysDate format,
            // and exactly one must exist.
            string file = Directory.GetFiles(CLog.GetLogFolder(), "sys_" + DateTime.Now.FmtToSysDate() + ".log").Single();
            Assert.Contains("text " + tag, File.ReadAllText(file));
        }
    }
}
