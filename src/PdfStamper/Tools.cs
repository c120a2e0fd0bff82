/*
 * Shared helpers: pick a document's file snapshot by exact creation time, wrap stamp position data
 * as a UTF-8 JSON stream, and copy a stream into a byte array.
 */
using Ascon.Pilot.SDK;
using PdfStamper.Models;
using PdfStamper.Serializing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PdfStamper
{
    public class Tools
    {
        public static IFilesSnapshot GetFilesSnapshot(IDataObject document, DateTime? documentVersion)
        {
            // When no version is given, the current files are wanted.
            if (!documentVersion.HasValue)
            {
                return document.ActualFileSnapshot;
            }

            // The actual snapshot goes first, so it wins if a previous one has the same creation
            // ticks; the result is null when none match.
            var documentSnapshots = new List<IFilesSnapshot> { document.ActualFileSnapshot };
            documentSnapshots.AddRange(document.PreviousFileSnapshots);
            return documentSnapshots.FirstOrDefault(snapshot => snapshot.Created.Ticks.Equals(documentVersion.Value.Ticks));
        }
        public static Stream GetStreamFromStampData(StampPosition stampPosition)
        {
            var json = Serializing.Serializer.SerializeToJson(stampPosition);
            var arr = Encoding.UTF8.GetBytes(json);
            var memStream = new MemoryStream();
            memStream.Write(arr, 0, arr.Length);
            // Rewinds so that readers start at the first byte of the JSON; the caller owns and
            // must dispose the stream.
            memStream.Position = 0;

            return memStream;
        }

        public static byte[] StreamToArray(Stream stream)
        {
            // Copying starts at the current position, not at the beginning, and the finally block
            // puts the position back even if the copy throws.
            var position = stream.Position;
            try
            {
                using (var memStream = new MemoryStream())
                {
                    stream.CopyTo(memStream);
                    memStream.Position = 0;
                    return memStream.ToArray();
                }
            }
            finally
            {
                stream.Position = position;
            }
        }
    }
}
