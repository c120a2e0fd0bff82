/*
 * Holds a stamp's X and Y coordinates as doubles, as read from or written to JSON.
 */
namespace PdfStamper.Models
{
    public class StampPosition
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
