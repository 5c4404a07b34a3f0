/*
 * Sends form fields and files as one multipart/form-data POST and returns the response body as a
 * string. Each form field becomes a StringMimePart and each file a StreamMimePart. Every part's
 * header bytes are generated first so that the exact Content-Length can be set before any data is
 * written. Parts are then streamed as header, data and CRLF, followed by a closing boundary. Each
 * part's stream is disposed right after it is copied, or every stream is disposed if any step
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using TeldaDor.Common;

namespace TeldaDor.ServicePart.Utils.UploadHelper
{
    public static class HttpUploadHelper
    {
        // Upload files and form variables.
        public static string Upload(string url,
            UploadFile[] files, NameValueCollection form)
        {
            // The body is read as text with StreamReader, which defaults to UTF-8 unless a byte
            // order mark says otherwise.
            var response = Upload((HttpWebRequest)WebRequest.Create(url), files, form);
            using (var responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream))
                return reader.ReadToEnd();
        }

        private static HttpWebResponse Upload(HttpWebRequest req,
            UploadFile[] files, NameValueCollection form)
        {
            //Web GPRS operator sends HTTP content before receiving the header, we must set ReadWriteTimeout.
            req.ReadWriteTimeout = 60000;
            //Timeout is used for all normal operation after connection
            req.Timeout = 60000;
            req.KeepAlive = false;
            //Web GPRS operator removes "Expect: 100-continue" header, we don't send it.
            req.ProtocolVersion = HttpVersion.Version10;

            // The first -- after Content-Type field is mandatory,
            // the last -- mark the end of the HTTP content.
            var mimeParts = new List<MimePart>();

            try
            {
                // Include form fields.
                foreach (var key in form.AllKeys)
                {
                    var part = new StringMimePart();
                    part.Headers["Content-Disposition"] =
                        "form-data; name=\"" + key + "\"";
                    part.StringData = form[key];
                    mimeParts.Add(part);
                }

                // Include files.
                int n = 0;
                // n counts only files without a field name, so names "", "doc", "" become "file0",
                // "doc", "file1". The name is written back into the UploadFile.
                foreach (UploadFile file in files)
                {
                    var part = new StreamMimePart();
                    if (String.IsNullOrEmpty(file.FieldName))
                        file.FieldName = "file" + n++;

                    part.Headers["Content-Disposition"] =
                        "form-data; name=\"" + file.FieldName + "\"; filename=\"" + file.FileName + '"';
                    part.Headers["Content-Type"] = file.ContentType;
                    part.SetStream(file.Data);
                    mimeParts.Add(part);
                }

                // The boundary is ten dashes followed by the current clock ticks in hex. The same
                // string appears in Content-Type, in every part header and in the footer.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                req.ContentType = "multipart/form-data; boundary=" + boundary;

                long contentLength = 0;

                byte[] footer = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                req.Method = "POST";

                // This call fills each part's Header, so it must run before the write loop below;
                // it returns header length plus data length plus 2 for the trailing CRLF.
                foreach (MimePart part in mimeParts)
                    contentLength += part.GenerateHeaderFooterData(boundary);

                // ContentLength must equal the bytes written exactly; for example, a 60-byte
                // header with 40 bytes of data counts 102, plus the footer.
                req.ContentLength = contentLength + footer.Length;


                byte[] buffer = new byte[8192];
                byte[] afterFile = Encoding.UTF8.GetBytes("\r\n");
                int read;
                using (var reqStream = req.GetRequestStream())
                {
                    foreach (MimePart part in mimeParts)
                    {
                        reqStream.Write(part.Header, 0, part.Header.Length);
                        // Data is copied in 8 KB chunks from the stream's current position.
                        while ((read = part.Data.Read(buffer, 0, buffer.Length)) > 0)
                            reqStream.Write(buffer, 0, read);
                        part.Data.Dispose();

                        // Write new line for next field, required only for file field..
                        reqStream.Write(afterFile, 0, afterFile.Length);
                    }

                    // Write the footer boundary.
                    reqStream.Write(footer, 0, footer.Length);
                }

                // The using block has closed the request stream before the response is requested.
                return (HttpWebResponse)req.GetResponse();
            }
            catch
            {
                // Dispose only in case of error.
                // In normal operation just before returning.
                foreach (MimePart part in mimeParts)
                    if (part.Data != null)
                        part.Data.Dispose();

                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
    }

    /// <summary>
    /// Holds a part's headers and its data stream. Header stays null until GenerateHeaderFooterData
    /// runs.
    /// </summary>
    public abstract class MimePart
    {
        private readonly NameValueCollection _headers = new NameValueCollection();
        private byte[] _header;

        public NameValueCollection Headers
        {
            get { return _headers; }
        }

        public byte[] Header
        {
            get { return _header; }
        }

        public abstract Stream Data { get; }

        /// <summary>
        /// For a field "a" with boundary B this produces "--B", a newline, "Content-Disposition:
        /// form-data; name="a"", a newline and a blank line. AppendLine uses Environment.NewLine,
        /// which is CRLF on Windows. Data.Length requires a stream that supports Length.
        /// </summary>
        public long GenerateHeaderFooterData(string boundary)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("--");
            sb.Append(boundary);
            sb.AppendLine();

            foreach (string key in _headers.AllKeys)
            {
                sb.Append(key);
                sb.Append(": ");
                sb.AppendLine(_headers[key]);
            }
            sb.AppendLine();
            _header = Encoding.UTF8.GetBytes(sb.ToString());

            // The extra 2 matches the CRLF that Upload writes after each part's data.
            return _header.Length + Data.Length + 2;
        }
    }

    /// <summary>
    /// Data is null until SetStream is called, and the stream is passed in as-is.
    /// </summary>
    public class StreamMimePart : MimePart
    {
        private Stream _data;

        public void SetStream(Stream stream)
        {
            _data = stream;
        }

        public override Stream Data
        {
            get { return _data; }
        }
    }

    public class StringMimePart : MimePart
    {
        private Stream _data;

        public string StringData
        {
            // Each assignment encodes the value as UTF-8 into a new MemoryStream; a null value
            // makes GetBytes throw.
            set { _data = new MemoryStream(Encoding.UTF8.GetBytes(value)); }
        }

        public override Stream Data
        {
            get { return _data; }
        }
    }

    /// <summary>
    /// Wraps a file opened for reading, together with its form field name, sent file name and
    /// content type. Upload disposes Data after copying it, and Dispose here can also close it.
    /// </summary>
    public class UploadFile : IDisposable
    {
        private UploadFile(Stream data, string fieldName,
            string fileName, string contentType)
        {
            Data = data;
            FieldName = fieldName;
            FileName = fileName;
            ContentType = contentType;
        }

        /// <summary>
        /// The file is opened at construction, and only the file name portion of the path is sent
        /// as filename. Note that the parameter order differs from the private constructor.
        /// </summary>
        public UploadFile(string fileName, string fieldName, string contentType)
            : this(File.OpenRead(fileName), fieldName, Path.GetFileName(fileName), contentType)
        { }

        public Stream Data { get; private set; }

        public string FieldName { get; set; }

        public string FileName { get; private set; }

        public string ContentType { get; private set; }

        /// <summary>
        /// Close and Dispose are guarded separately, so a failure in either is logged rather than
        /// thrown.
        /// </summary>
        public void Dispose()
        {
            if (Data != null)
            {
                try
                {
                    Data.Close();
                }
                catch (Exception ex)
                {
                    Log.Error(this, "UploadFile dispose exception (close) : " + ex);
                }

                try
                {
                    Data.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error(this, "UploadFile dispose exception (dispose) : " + ex);
                }
            }
        }
    }
}
