// Stand-in for the devices at the far end of a serial line, which this machine lacks: sunbed
// timer consoles and a caller-ID modem. It opens its end of a pseudo-terminal pair made by
// socat (the program under test opens the other end as its serial port) and answers as the
// device named by the first argument would.
using System;
using System.IO;

namespace Devices
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Devices.exe <device> <pty> [options]");
                return 1;
            }
            string[] options = new string[args.Length - 2];
            Array.Copy(args, 2, options, 0, options.Length);
            using (PtyStream port = new PtyStream(args[1]))
            {
                switch (args[0])
                {
                    case "modem": return Modem.Run(port, options);
                    case "tmax":
                        return TMax.Run(port, options);
                    case "sigma":
                        return Sigma.Run(port, options);
                    case "caliber":
                        return Caliber.Run(port, options);
                    default:
                        Console.WriteLine("Unknown device: " + args[0]);
                        return 1;
                }
            }
        }
    }

    /// <summary>
    /// The device's end of the pty, read and written through two FileStreams: a Mono FileStream
    /// that does both writes out what it has read ahead, and drops it when flushed.
    /// </summary>
    class PtyStream : Stream
    {
        private readonly FileStream input, output;

        public PtyStream(string path)
        {
            input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public string Name
        {
            get { return input.Name; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return input.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            output.Write(buffer, offset, count);
            output.Flush();
        }

        public override void Flush()
        {
            output.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                input.Dispose();
                output.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
