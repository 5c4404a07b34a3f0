/*
 * A persistent queue addressed by byte offset, stored as a directory of segment files, each named
 * after the queue offset of its first byte. The constructor reloads the files in offset order,
 * recovers the consumed offset from commit records and positions the reader there. Writers append
 * to the last segment, roll over to a new one when a record would not fit, and wake threads
 * blocked in WaitForData. The reader pulls records with ReadAtMostN, then CommitConsumed appends
 * the offset it reached as a record and deletes surplus segments that are fully consumed. The
 * write lock guards the segment list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LogQueueLib.Models;


namespace LogQueueLib
{
    public class LogQueue : IDisposable
    {
        static readonly ILogger Logger = LogFacade.GetLogger("LogQueue");
        //Public
        public string BaseDir { get; private set; }
        public ulong Consumed { get; private set; }
        public ulong Written { get; private set; }
        public int MaxSegments { get; private set; }
        public long MaxSegmentSize { get; private set; }

        /// <summary>
        /// Monitor used by WaitForData; Write pulses it after every append.
        /// </summary>
        private readonly object _dataWaitObject = new object();
        /// <summary>
        /// Serialises writes and guards changes to the segment list and to the current write
        /// segment.
        /// </summary>
        private readonly object _writeWaitObject = new object();


        private LinkedList<Segment> _segments;
        private Segment _currentWriteSegment;
        private Segment _currentReadSegment;


        /// <summary>
        /// Record type reserved for commit records, whose data is the consumed offset as an 8-byte
        /// unsigned integer.
        /// </summary>
        public enum RecordTypes : ushort
        {
            ConsumedValue = 0
        }


        public LogQueue(string baseDir, int maxSegments, long maxSegmentSize)
        {
            BaseDir = baseDir;
            MaxSegments = maxSegments;
            MaxSegmentSize = maxSegmentSize;

            Consumed = 0;
            Written = 0;
            
            _segments = new LinkedList<Segment>();

            Directory.CreateDirectory(baseDir);
            var dir = new DirectoryInfo(baseDir);
            var segmentsToLoad = dir.GetFiles("*" + Segment.SegmentExt).ToList();
            //When empty
            if (segmentsToLoad.Count == 0) InitEmptyQueue();
            else
            {
                //Sort by first offset in file
                segmentsToLoad.Sort((a, b) => FileInfoToOffset(a).CompareTo(FileInfoToOffset(b)));

                // Once a file has had to be truncated at a bad record, every later file is deleted
                // instead of loaded, so the queue ends at the last valid record.
                bool shouldBreak = false;
                foreach (var fileInfo in segmentsToLoad)
                {
                    if (!shouldBreak)
                    {
                        // The scan keeps the largest committed offset it sees, so commits in any
                        // loaded file count; commits of 500 and 1040 leave Consumed at 1040.
                        var s = new Segment(fileInfo.FullName, r =>
                        {
                            if (r.DataType == (ushort)RecordTypes.ConsumedValue)
                            {
                                var nc = BitConverter.ToUInt64(r.Data, 0);
                                Consumed = nc > Consumed ? nc : Consumed;
                            }
                        });
                        shouldBreak = s.Shrinked;
                        _segments.AddLast(s);
                    }
                    else
                    {
                        Logger.Error("Deleting currupted segment: " + fileInfo.Name);
                        fileInfo.Delete();
                    }
                }
            }
            // Example with segments based at 0 and 1000, the first 1000 bytes long: Consumed 1500
            // selects the second segment and seeks to 500; Consumed 1000 selects the first, seeked
            // to its end, and reading then moves on to the next.
            _currentWriteSegment = _segments.Last();
            // A consumed offset at or before the first remaining segment means none of the kept
            // data is consumed, so reading starts at that segment's beginning.
            if (Consumed <= _segments.First().BaseOffset)
            {
                _currentReadSegment = _segments.First();
                _currentReadSegment.Seek(0);
            }
            else
            {
                foreach (var segment in _segments)
                {
                    if (Consumed > segment.BaseOffset && Consumed - segment.BaseOffset <= (ulong)segment.Size)
                    {
                        _currentReadSegment = segment;
                        segment.Seek((long)(Consumed - segment.BaseOffset));
                        break;
                    }
                    // Reached when the consumed offset falls in a gap before this segment; no seek
                    // is made, so reading starts at the segment's beginning.
                    if (Consumed < segment.BaseOffset)
                    {
                        Logger.Error("Segment for the Consumed value " + Consumed + " is not available, starting from next");
                        _currentReadSegment = segment;
                        break;
                    }
                }
            }
            Logger.Info("Readed " + _segments.Count + " segments");
            Logger.Info("WriteSegment is " + _currentWriteSegment.BaseOffset);
            Logger.Info("ReadSegment is " + _currentReadSegment.BaseOffset);
        }

        public void Write(Record record)
        {
            lock (_writeWaitObject)
            {
                // Each record must fit in a segment on its own, otherwise no rollover could hold
                // it.
                if (record.FullSize > MaxSegmentSize) throw new ArgumentException("Record is bigger than MaxSegmentSize");

                // On rollover the new segment's base is the old base plus its size, which keeps
                // offsets contiguous; base 0 with 990 bytes and a 20-byte record under a 1000
                // limit opens 990.seg.
                if (_currentWriteSegment.Size + record.FullSize > MaxSegmentSize)
                {
                    _currentWriteSegment = new Segment(BaseDir, _currentWriteSegment.BaseOffset + (ulong)_currentWriteSegment.Size);
                    _segments.AddLast(_currentWriteSegment);
                }
                _currentWriteSegment.Write(record);

                // Pulsing under the data lock wakes every waiter in WaitForData after the record
                // is flushed.
                lock (_dataWaitObject)
                {
                    Monitor.PulseAll(_dataWaitObject);
                }
            }
        }


        public List<Record> ReadAtMostN(int n)
        {
            // Returns null when the reader has caught up with the write segment; otherwise returns
            // a list of at most n records, which may span segments.
            if (_currentReadSegment == _currentWriteSegment && _currentReadSegment.Readed == _currentReadSegment.Written) return null;
            var readed = new List<Record>();
            while (readed.Count < n && (_currentReadSegment != _currentWriteSegment || _currentReadSegment.Readed < _currentReadSegment.Written))
            {
                var r = _currentReadSegment.ReadAtMostN(n - readed.Count);
                if (r != null) readed.AddRange(r);

                // An exhausted non-last segment advances the reader to the next segment in the
                // list, under the writer's lock that guards the list.
                lock (_writeWaitObject)
                {
                    // An empty or null read means this segment is exhausted; the reader never
                    // leaves the last segment, because the writer may still append to it.
                    if ((r == null || r.Count == 0) && _currentReadSegment != _segments.Last())
                    {
                        _currentReadSegment = _segments.Find(_currentReadSegment).Next.Value;
                    }
                }
            }
            return readed;
        }

        public void CommitConsumed()
        {   
            // The committed value is the reader's absolute offset; base 990 with 50 bytes read
            // gives 1040. The commit record goes through Write like any data, so readers also
            // receive it with DataType 0.
            var val = _currentReadSegment.BaseOffset + (ulong)_currentReadSegment.Readed;
            Write(new Record((ushort)RecordTypes.ConsumedValue, BitConverter.GetBytes(val)));
            Consumed = val;
            Compact();
        }

        /// <summary>
        /// A timeout of 0 waits without limit; any other value is in milliseconds, and the method
        /// gives no sign of whether data arrived.
        /// </summary>
        public void WaitForData(int timeout = 0)
        {
            // Returns at once when unread data exists. The check runs under the wait lock, so a
            // write after it pulses only once this thread waits.
            lock (_dataWaitObject)
            {
                if (_currentReadSegment != _currentWriteSegment || _currentReadSegment.Readed < _currentReadSegment.Written) return;
                if (timeout != 0) Monitor.Wait(_dataWaitObject, timeout);
                else Monitor.Wait(_dataWaitObject);
            }
        }



        /// <summary>
        /// Starts a fresh queue with one segment file at offset 0, used for both reading and
        /// writing.
        /// </summary>
        private void InitEmptyQueue()
        {
            _segments = new LinkedList<Segment>();
            _segments.AddLast(new Segment(BaseDir, 0));
            _currentWriteSegment = _segments.First();
            _currentReadSegment = _segments.First();
            Consumed = 0;
            Written = 0;
        }
        private void Compact()
        {
            int before;
            // Keeps at least MaxSegments files and only deletes segments ending strictly before
            // the consumed offset; the writer's lock guards the list.
            lock (_writeWaitObject)
            {
                before = _segments.Count;
                // Example with MaxSegments 2, segments covering 0 to 1000, 1000 to 2000 and from
                // 2000, and Consumed 1500: the first segment is deleted, and the second is kept
                // because it ends after 1500 and only two remain.
                while (_segments.Count > MaxSegments &&
                    _segments.First().BaseOffset + (ulong)_segments.First().Size < Consumed)
                {
                    _segments.First().Delete();
                    _segments.RemoveFirst();
                }
            }
            Logger.Info("Removed " + (before - _segments.Count) + " segments after the compaction");
        }

        private ulong FileInfoToOffset(FileInfo info)
        {
            // Parses the base offset from the file name, so 1000.seg gives 1000 and files sort by
            // number rather than by text.
            return ulong.Parse(info.Name.Substring(0, info.Name.Length - Segment.SegmentExt.Length));
        }

        public void Dispose()
        {
            // Closes every segment's streams; the files stay on disk.
            foreach (var segment in _segments)
            {
                segment.Dispose();
            }
        }

        public void Delete()
        {
            // Removes every segment file from disk, closing its streams first.
            foreach (var segment in _segments)
            {
                segment.Delete();
            }
        }
    }
}
