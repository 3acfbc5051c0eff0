/*
 * Wraps System.IO.FileStream for writing. Construct it with a path, call Open before Write or
 * Flush, and Close when done, which disposes the stream and clears it.
 */
using System.IO;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// A file opened for writing, over System.IO.
    /// </summary>
    public class FileStream {

        private System.IO.FileStream _Stream;

        public FileStream(string path) {
            Path = path;
        }

        public string Path { get; private set; }

        public void Open(FileStreamAccess access) {
            // FileMode.Create makes the file or truncates an existing one.
            _Stream = new System.IO.FileStream(Path, FileMode.Create, FileAccess.Write);
        }

        public void Write(byte[] buffer, int offset, int length) {
            _Stream.Write(buffer, offset, length);
        }

        public void Flush() {
            _Stream.Flush();
        }

        public void Close() {
            _Stream.Dispose();
            _Stream = null;
        }
    }
}
