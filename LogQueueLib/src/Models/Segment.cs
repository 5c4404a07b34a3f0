/*
 * Manages one segment file, named after its base offset, with an appending writer and a separate
 * reader over the same file. When the file already exists, the constructor first scans its
 * records, passes each valid one to the callback, cuts the file back at the first damaged record
 * and sets Shrinked. The writer publishes the count of flushed bytes through Interlocked, and the
 * reader reads only below that count, so it never meets a half-written record. Size is the
 * writer's position and Readed is the reader's, both byte offsets within the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LogQueueLib.Models
{
    public class Segment : IDisposable
    {
        public const string SegmentExt = ".seg";
        
        public UInt64 BaseOffset { get; private set; }
        private readonly string _fullPath;
        private readonly BinaryWriter _binaryWriter;
        private readonly BinaryReader _binaryReader;
        private long _written;
        public bool Shrinked { get; private set; }

        public long Size { get { return _binaryWriter.BaseStream.Position; } }
        public long Readed { get { return _binaryReader.BaseStream.Position; } }
        public long Written { get { return Interlocked.Read(ref _written); } }
        
        /// <summary>
        /// Takes a full file path; dir/1000.seg gives directory dir and base offset 1000.
        /// </summary>
        public Segment(string path, Action<Record> scanAction = null)
            : this(Path.GetDirectoryName(path), UInt64.Parse(Path.GetFileNameWithoutExtension(path)), scanAction)
        {
        }

        public Segment(string basePath, UInt64 baseOffset, Action<Record> scanAction = null)
        {
            BaseOffset = baseOffset;
            _fullPath = Path.Combine(basePath, baseOffset + SegmentExt);
            Shrinked = false;

            if (File.Exists(_fullPath)) { CheckSegment(scanAction, true); }

            // Append mode puts the writer at the end of the file, so Size and the written count
            // start at the existing length.
            _binaryWriter = new BinaryWriter(new FileStream(_fullPath, FileMode.Append));
            _written = _binaryWriter.BaseStream.Position;
            // The reader opens with read-write sharing because the writer keeps the file open, and
            // it starts at offset 0.
            _binaryReader = new BinaryReader(new FileStream(_fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        public long Write(Record record)
        {
            var oldPos = _binaryWriter.BaseStream.Position;
            try
            {
                var written = record.ToBinaryWriter(_binaryWriter);
                // Flushing before raising the written count keeps readers from seeing bytes not
                // yet in the file; on failure the count stays unchanged.
                _binaryWriter.Flush();
                Interlocked.Add(ref _written, written);
                return written;
            }
            catch (IOException)
            {
                // Rewinds the writer to where the failed record began before rethrowing.
                _binaryWriter.BaseStream.Seek(oldPos, SeekOrigin.Begin);
                throw;
            }
        }

        public List<Record> ReadAtMostN(int n)
        {
            // Returns null when the reader is at the written count; a damaged record throws
            // InvalidDataException.
            if (_binaryReader.BaseStream.Position == Interlocked.Read(ref _written)) return null;
            var list = new List<Record>();
            while (_binaryReader.BaseStream.Position < Interlocked.Read(ref _written) && list.Count < n)
            {
                list.Add(Record.FromBinaryReader(_binaryReader));
            }
            return list;
        }
        public void Seek(long pos)
        {
            // Refuses positions past the written bytes.
            if (_written < pos) throw new ArgumentException("Start read offset is greater than the segment!");
            _binaryReader.BaseStream.Seek(pos, SeekOrigin.Begin);
        }

        private void CheckSegment(Action<Record> scanAction, bool shrinkOnError = false)
        {
            using (var br = new BinaryReader(new FileStream(_fullPath, FileMode.Open)))
            {
                long sPos = 0;
                try
                {
                    // sPos holds the end of the last valid record; with records ending at 40 and
                    // 80 and damage after that, the file is cut to 80 bytes.
                    while (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        var r = Record.FromBinaryReader(br);
                        sPos = br.BaseStream.Position;
                        if (scanAction != null) scanAction(r);
                    }
                }
                catch (InvalidDataException)
                {
                    // Only the constructor's call passes true; with false, the error propagates.
                    if(!shrinkOnError) throw;
                    br.BaseStream.SetLength(sPos);
                    Shrinked = true;
                }
            }
        }
        public void Dispose()
        {
            if (_binaryWriter != null) _binaryWriter.Close();
            if (_binaryReader != null) _binaryReader.Close();
        }

        public void Delete()
        {
            // Closes both streams before deleting the file.
            Dispose();
            File.Delete(_fullPath);
        }
    }
}
