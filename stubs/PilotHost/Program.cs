// A short example host standing in for the Pilot-ICE client: it does Pilot's part for a signed PDF
// in a folder (see FolderHost) and calls PdfStamper as Pilot does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    static class Program
    {
        const string Usage = "usage: PilotHost.exe stamp <folder> <type name> <mode> <out.pdf>\n       PilotHost.exe move <folder> <stampId> <x> <y>";

        static int Main(string[] args)
        {
            if (args.Length == 5 && args[0] == "stamp")
                return Stamp(args[1], args[2], (PdfStamperMode)Enum.Parse(typeof(PdfStamperMode), args[3], true), args[4]);
            if (args.Length == 5 && args[0] == "move")
                return Move(args[1], args[2], double.Parse(args[3], CultureInfo.InvariantCulture), double.Parse(args[4], CultureInfo.InvariantCulture));
            Console.Error.WriteLine(Usage);
            return 2;
        }

        // MEF can't compose PdfStamper under Mono, so the host calls its [ImportingConstructor] as MEF would.
        static global::PdfStamper.PdfStamper Load(FolderHost host)
        {
            var stamper = new global::PdfStamper.PdfStamper(host, host, host, host);
            host.SettingsKey = stamper.Key;
            return stamper;
        }

        static int Stamp(string folder, string typeName, PdfStamperMode mode, string outPdf)
        {
            var host = new FolderHost(folder, typeName);
            var stamper = Load(host);
            var pdf = host.Document.ActualFileSnapshot.Files.First(f => f.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
            foreach (var request in pdf.SignatureRequests)
                Console.WriteLine($"stamp {request.Signs.Last()} role {request.Role}");

            var canAdd = stamper.CanAddStamps(host.Context);
            Console.WriteLine($"CanAddStamps: {canAdd}");
            if (!canAdd) return 1;

            using (var stream = new MemoryStream())
            {
                using (var file = host.OpenRead(pdf))
                    file.CopyTo(stream);
                stream.Position = 0;
                stamper.AddStamps(stream, mode, host.Context);
                File.WriteAllBytes(outPdf, stream.ToArray());
            }
            Console.WriteLine($"written {outPdf}");
            return 0;
        }

        static int Move(string folder, string stampId, double x, double y)
        {
            var host = new FolderHost(folder, "");
            Load(host).OnStampPositionChanged(new StampPositionArgs { Context = host.Context, StampId = stampId, X = x, Y = y });
            Console.WriteLine($"stored {stampId}.stamp.sys");
            return 0;
        }
    }
}
