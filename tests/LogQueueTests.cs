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
	}
}
