/*
 * Pairs a file path with an optional entry name for a zip archive. Equality and hashing use only
 * Path, with ordinal, case-sensitive comparison, so two instances with the same path but different
 * NameInZip are equal and a HashSet keeps only the first. Path is settable, so it must not change
 * while the object sits in a hashed collection.
 */
using System.IO;
using Ionic.Zip;

namespace TeldaDor.ServicePart.Utils
{
    public class ZipFileData
    {
        public string Path
        {
            get;
            set;
        }

        public string NameInZip
        {
            get;
            private set;
        }

        public ZipFileData(string path)
        {
            Path = path;
            // A null NameInZip is the state the one-argument constructor leaves.
            NameInZip = null;
        }

        public ZipFileData(string path, string nameInZip)
        {
            Path = path;
            NameInZip = nameInZip;
        }

        private bool Equals(ZipFileData other)
        {
            return string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types means an instance is never equal to an instance of a
            // subclass.
            if (obj.GetType() != GetType()) return false;
            return Equals((ZipFileData) obj);
        }

        public override int GetHashCode()
        {
            // A null Path hashes to 0, which stays consistent with Equals treating two null paths
            // as equal.
            return Path != null ? Path.GetHashCode() : 0;
        }
    }
}
