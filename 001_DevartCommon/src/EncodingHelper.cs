/*
 * Detects text encodings from byte-order marks and content, reads files and streams as text, and
 * describes encodings and line endings for display. The private ReadText reads the bytes and
 * checks the first four against known marks. When none matches, it tries UTF-8 before falling back
 * to Encoding.Default. The public ReadText and GetEncoding overloads wrap either it or the mark
 * check. Path-based overloads open files with read-write sharing and close them in finally.
 */
using System;
using System.IO;
using System.Text;

namespace Devart.Common {
    public static class EncodingHelper {
        public static string ReadText(string filePath) {
            Encoding fileEncoding;
            return ReadText(filePath, out fileEncoding);
        }

        public static string ReadText(string filePath, out Encoding fileEncoding) {
            // ReadWrite sharing lets the file be read while another process has it open for
            // writing.
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try {
                return ReadText(fs, out fileEncoding);
            }
            finally {
                if (fs != null) {
                    fs.Close();
                }
            }
        }

        public static string ReadText(Stream stream, out Encoding fileEncoding) {
            int headerSize;
            // maxBytes 0 means the whole stream.
            return ReadText(stream, 0, true, out fileEncoding, out headerSize);
        }

        public static string ReadText(Stream stream, int maxBytes, out Encoding fileEncoding) {
            int headerSize;
            return ReadText(stream, maxBytes, true, out fileEncoding, out headerSize);
        }

        /// <summary>
        /// read false skips the final decode when the UTF-8 check did not already produce text; the
        /// encoding and header size are still set.
        /// </summary>
        private static string ReadText(Stream stream, int maxBytes, bool read, out Encoding fileEncoding, out int headerSize) {
            string res = null;
            byte[] buffer = ReadBytes(stream, maxBytes);
            // Filler for buffers shorter than four bytes. 7 appears in none of the checked marks,
            // so missing bytes cannot match.
            byte[] header = { 7, 7, 7, 7 };
            Array.Copy(buffer, header, Math.Min(4, buffer.Length));
            fileEncoding = GetEncoding(header, out headerSize);
            // No mark found, so try UTF-8. Reference comparison works because GetEncoding returns
            // the Encoding.Default instance itself in that case.
            if ((object)fileEncoding == (object)Encoding.Default) {
                res = Encoding.UTF8.GetString(buffer);
                // A replacement char before the end is taken to mean the bytes are not UTF-8, so
                // res is cleared and the default encoding decodes below.
                int rindex = res.IndexOf('\uFFFD');
                if (rindex >= 0) {
                    // If the replacement char is only at the end and a byte cap is in force, the
                    // last char is taken as a multibyte sequence cut by the cap and dropped.
                    // Otherwise the text falls back to the default encoding.
                    if (rindex < res.Length - 1) {
                        res = null;
                    }
                    else if (maxBytes > 0 && res.Length > 0) {
                        res = res.Substring(0, res.Length - 1);
                    }
                    else {
                        res = null;
                    }
                }
                else if (res.Length < buffer.Length) {
                    // Fewer chars than bytes means multibyte UTF-8 sequences decoded cleanly, for
                    // example two bytes becoming one char, so UTF-8 without a mark is reported.
                    // Pure ASCII keeps Encoding.Default.
                    fileEncoding = new UTF8Encoding(false);
                }
            }
            if (res == null && read) {
                // Decoding skips the mark bytes, for example 3 for a UTF-8 mark.
                res = fileEncoding.GetString(buffer, headerSize, buffer.Length - headerSize);
            }
            return res;
        }

        public static void GetEncoding(Stream stream, out Encoding fileEncoding, out int headerSize) {
            // Reads up to 4096 bytes from the current position and does not rewind; only the
            // encoding and mark size are used.
            ReadText(stream, 0x1000, false, out fileEncoding, out headerSize); // max read 4K for encoding detect
        }

        public static Encoding GetEncoding(Stream stream) {
            byte[] header = null;
            // Reads at most four bytes, and the finally restores the position, so callers can read
            // the stream afterwards from where it was.
            long position = stream.Position;
            try {
                if (stream.CanSeek) {
                    header = new byte[4];
                    stream.Read(header, 0, 4);
                }
                else {
                    return Encoding.Default;
                }
            }
            finally {
                stream.Position = position;
            }
            return GetEncoding(header);
        }

        public static Encoding GetEncoding(byte[] header) {
            int headerLength;
            return GetEncoding(header, out headerLength);
        }

        /// <summary>
        /// The four-byte UTF-32LE mark FF FE 00 00 is tested before the two-byte UTF-16LE mark FF
        /// FE it starts with. Needs at least three bytes, and four when the first ones start the
        /// UTF-32BE mark. headerSize is the mark length, or 0 when Encoding.Default is returned.
        /// </summary>
        public static Encoding GetEncoding(byte[] header, out int headerSize) {
            if (header[0] == 0x2b && header[1] == 0x2f && header[2] == 0x76) {
                headerSize = 3;
                return Encoding.UTF7;
            }
            if (header[0] == 0xef && header[1] == 0xbb && header[2] == 0xbf) {
                headerSize = 3;
                return Encoding.UTF8;
            }
            if (header[0] == 0 && header[1] == 0 && header[2] == 254 && header[3] == 255) {
                headerSize = 4;
                return Encoding.GetEncoding(12001);// UTF-32BE
            }
            if (header[0] == 255 && header[1] == 254 && header[2] == 0 && header[3] == 0) {
                headerSize = 4;
                return Encoding.UTF32;
            }
            if (header[0] == 0xff && header[1] == 0xfe) {
                headerSize = 2;
                return Encoding.Unicode;
            }
            if (header[0] == 0xfe && header[1] == 0xff) {
                headerSize = 2;
                return Encoding.GetEncoding(1201);// UTF-16BE
            }
            headerSize = 0;
            return Encoding.Default;
        }

        public static Encoding GetFileEncoding(string filePath) {
            // A missing file gives Encoding.Default instead of throwing.
            if (!File.Exists(filePath)) {
                return Encoding.Default;
            }
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try {
                return GetEncoding(fs);
            }
            finally {
                if (fs != null) {
                    fs.Close();
                }
            }
        }

        public static Encoding GetDefaultFileEncoding() {
            return Encoding.Default;
        }

        public static string[] GetText(Stream stream) {
            LineReader logReader = new LineReader(stream);
            return logReader.ReadLines();
        }

        public static string[] GetText(string filePath) {
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try {
                return GetText(fs);
            }
            finally {
                if (fs != null) {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// The first line break found decides. Example: a\nb\r\n has \n at 1 and \r at 3, not
        /// adjacent, so \n wins; a\r\nb gives \r\n. With no break, windowsByDefault picks \r\n or
        /// null.
        /// </summary>
        public static string GetNewLine(string text, bool windowsByDefault) {
            if (!String.IsNullOrEmpty(text)) {
                // Windows CRLF
                // Linux LF
                // OS 9   CR
                int crIndex = text.IndexOf('\r');
                int nlIndex = text.IndexOf('\n');
                if (crIndex < 0) {
                    if (nlIndex < 0) {
                        return windowsByDefault ? "\r\n" : null;
                    }
                    return "\n";
                }
                if (nlIndex < 0) {
                    return "\r";
                }
                if (nlIndex != crIndex + 1) {
                    if (nlIndex < crIndex) {
                        return "\n";
                    }
                    return "\r";
                }
                return "\r\n";
            }
            if (!windowsByDefault) {
                return null;
            }
            return "\r\n";
        }

        /// <summary>
        /// The default code page is checked first, so it is labeled System default even when it
        /// also matches a case below. A line-ending suffix is added only for the three endings
        /// GetNewLine returns.
        /// </summary>
        public static string GetEncodingInfoString(Encoding encoding, string eol) {
            string encodingText;
            if (encoding == null) {
                encodingText = "Unknown";
            }
            else if (encoding.CodePage == Encoding.Default.CodePage) {
                encodingText = "System default";
            }
            else if (encoding.CodePage == 65000) {
                encodingText = "Unicode (UTF-7)";
            }
            else if (encoding.CodePage == 65001) {
                // A UTF-8 encoding with an empty preamble writes no signature.
                if (encoding.GetPreamble().Length == 0) {
                    encodingText = "Unicode (UTF-8)";
                }
                else {
                    encodingText = "Unicode (UTF-8 with signature)";
                }
            }
            else if (encoding.CodePage == 65005 || encoding.CodePage == 12000) {
                encodingText = "Unicode (UTF-32LE)";
            }
            else if (encoding.CodePage == 65006 || encoding.CodePage == 12001) {
                encodingText = "Unicode (UTF-32BE)";
            }
            else if (encoding.CodePage == 1200) {
                encodingText = "Unicode";
            }
            else if (encoding.CodePage == 1201) {
                encodingText = "Unicode (Big-Endian)";
            }
            else {
                encodingText = "DOS/Windows code page " + encoding.CodePage.ToString();
            }
            if (eol == "\r\n") {
                encodingText += " (Windows)";
            }
            else if (eol == "\n") {
                encodingText += " (Linux)";
            }
            else if (eol == "\r") {
                encodingText += " (Macintosh)";
            }
            return encodingText;
        }

        public static bool IsUnicodeEncoding(Encoding encoding) {
            // Type tests, so instances such as UTF8Encoding without a mark also count.
            return encoding is UTF8Encoding || encoding is UnicodeEncoding || encoding is UTF32Encoding || encoding is UTF7Encoding;
        }

        /// <summary>
        /// For non-Unicode encodings, round-trips the text in 10000-char pieces. If any piece
        /// changes, the text holds chars the encoding cannot keep, and UTF-8 without a mark is
        /// returned instead. Empty text keeps the given encoding.
        /// </summary>
        public static Encoding ValidateEncoding(string savingText, Encoding encoding) {
            if (!IsUnicodeEncoding(encoding)) {
                const int step = 10000;
                for (int i = 0; i < savingText.Length; i += step) {
                    string subString = savingText.Substring(i, Math.Min(step, savingText.Length - i));
                    byte[] buffer = encoding.GetBytes(subString);
                    string text = encoding.GetString(buffer);
                    if (text != subString) {
                        return new UTF8Encoding(false);
                    }
                }
            }
            return encoding;
        }

        /// <summary>
        /// maxBytes 0 or less reads the whole stream, else at most maxBytes. Length is used, so the
        /// stream must have that many bytes left from its position. Running out throws IOException,
        /// as does a length above Int32.MaxValue.
        /// </summary>
        private static byte[] ReadBytes(Stream stream, int maxBytes) {
            long lengthToRead = stream.Length;

            if (maxBytes > 0) {
                lengthToRead = Math.Min(stream.Length, maxBytes);
            }
            if (lengthToRead > Int32.MaxValue) {
                throw new IOException("Stream too big");
            }

            int Length = (int)lengthToRead;
            byte[] buffer = new byte[Length];
            int Index = 0;
            // Read may return fewer bytes than asked, so loop until the buffer is full.
            while (Length > 0) {
                int ReadLength = stream.Read(buffer, Index, Length);
                if (ReadLength == 0) {
                    throw new IOException("Unexpected end stream");
                }
                Index += ReadLength;
                Length -= ReadLength;
            }
            return buffer;
        }
    }
}
