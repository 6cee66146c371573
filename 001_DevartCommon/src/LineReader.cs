using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Devart.Common {
    public class LineReader {
        private readonly Stream stream;

        public LineReader(Stream stream) {
            this.stream = stream;
        }

        public string[] ReadLines() {
            Encoding encoding;
            List<string> lines = new List<string>();
            using (StringReader reader = new StringReader(EncodingHelper.ReadText(this.stream, out encoding))) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }
    }
}
