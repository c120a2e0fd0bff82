/*
 * Plain holder for a certificate's id, signer role, subject, thumbprint and validity dates, all
 * stored as strings.
 */
namespace PdfStamper.Models
{
    class CertificateInfo
    {
        public string Id { get; set; }
        public string SignerRole { get; set; }
        public string Subject { get; set; }
        public string Thumbprint { get; set; }
        public string ValidTo { get; set; }
        public string ValidFrom { get; set; }
    }
}
