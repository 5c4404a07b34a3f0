using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LogQueueLib;
using LogQueueLib.Models;

namespace LogQueueExample
{
	/// <summary>
	/// Writes five records, reads and commits two, reopens the queue and reads the rest:
	/// reading resumes after the last commit.
	/// </summary>
	static class Program
	{
		const ushort TextRecord = 1;

		static void Main(string[] args)
		{
			var dir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "logqueue-example");
			if (Directory.Exists(dir)) Directory.Delete(dir, true);

			using (var queue = new LogQueue(dir, 2, 4096))
			{
				for (int i = 1; i <= 5; i++)
					queue.Write(new Record(TextRecord, Encoding.UTF8.GetBytes("message " + i)));
				Print("read", queue.ReadAtMostN(2));
				queue.CommitConsumed();
				Console.WriteLine("committed, consumed offset " + queue.Consumed);
			}

			using (var queue = new LogQueue(dir, 2, 4096))
			{
				Console.WriteLine("reopened, consumed offset " + queue.Consumed);
				Print("read after reopen", queue.ReadAtMostN(10));
			}
		}

		static void Print(string what, List<Record> records)
		{
			// The queue's own commit records come back as data too; only text records are shown.
			foreach (var r in records.Where(r => r.DataType == TextRecord))
				Console.WriteLine(what + ": " + Encoding.UTF8.GetString(r.Data));
		}
	}
}
