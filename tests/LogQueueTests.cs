using System;
using System.IO;
using System.Linq;
using System.Text;
using LogQueueLib;
using Record = LogQueueLib.Models.Record;
using Xunit;

namespace Tests
{
	public class LogQueueTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "lq-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
		}

		static Record Text(string s)
		{
			return new Record(1, Encoding.UTF8.GetBytes(s));
		}

		static string[] Texts(System.Collections.Generic.List<Record> records)
		{
			return records == null ? new string[0] : records.Where(r => r.DataType == 1).Select(r => Encoding.UTF8.GetString(r.Data)).ToArray();
		}

		[Fact]
		public void ReadingResumesAfterTheLastCommitWhenReopened()
		{
			using (var q = new LogQueue(_dir, 2, 4096))
			{
				foreach (var s in new[] { "a", "b", "c" }) q.Write(Text(s));
				Assert.Equal(new[] { "a", "b" }, Texts(q.ReadAtMostN(2)));
				q.CommitConsumed();
			}
			using (var q = new LogQueue(_dir, 2, 4096))
			{
				Assert.Equal(new[] { "c" }, Texts(q.ReadAtMostN(10)));
			}
		}
	
		[Fact]
		public void DamagedTailIsCutOffOnReopenAndWritingGoesOn()
		{
			using (var q = new LogQueue(_dir, 2, 4096))
				foreach (var s in new[] { "a", "b" }) q.Write(Text(s));
			File.AppendAllText(Path.Combine(_dir, "0.seg"), "broken");
			using (var q = new LogQueue(_dir, 2, 4096))
			{
				q.Write(Text("c"));
				Assert.Equal(new[] { "a", "b", "c" }, Texts(q.ReadAtMostN(10)));
			}
		}

		[Fact]
		public void CommitCompactsConsumedSegmentsAndWaitWakesOnWrite()
		{
			using (var q = new LogQueue(_dir, 2, 64))
			{
				for (int i = 0; i < 12; i++) q.Write(Text("record " + i));
				Assert.Equal(12, Texts(q.ReadAtMostN(100)).Length);
				q.CommitConsumed();
				Assert.Equal(2, Directory.GetFiles(_dir, "*.seg").Length);
				// The commit record itself comes back as data before the wait.
				Assert.Empty(Texts(q.ReadAtMostN(10)));

				var writer = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(200); q.Write(Text("late")); });
				writer.Start();
				q.WaitForData(10000);
				Assert.Equal(new[] { "late" }, Texts(q.ReadAtMostN(10)));
			}
		}

		[Fact]
		public void ReaderKeepsUpWithAWriterThatRollsSegments()
		{
			const int count = 20000;
			var read = new System.Collections.Generic.List<string>();
			using (var q = new LogQueue(_dir, 2, 64))
			{
				var writer = new System.Threading.Thread(() =>
				{
					for (int i = 0; i < count; i++) q.Write(Text("r" + i));
				});
				writer.Start();
				var watch = System.Diagnostics.Stopwatch.StartNew();
				while (read.Count < count && watch.ElapsedMilliseconds < 60000)
				{
					q.WaitForData(3000);
					read.AddRange(Texts(q.ReadAtMostN(5)));
					q.CommitConsumed();
				}
				writer.Join();
			}
			Assert.Equal(Enumerable.Range(0, count).Select(i => "r" + i), read);
		}
	}
}
