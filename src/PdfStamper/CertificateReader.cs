/*
 * Builds stamp data from the signatures attached to a document version. GetSignatureRequests takes
 * the file snapshot for that version and keeps only signature requests that have at least one sign
 * whose last CAdES type is neither NotCades nor Cades_BES. GetInfosForStamps then resolves the
 * last sign of each request to its signature file in the same snapshot and turns it into a
 * CertificateInfo. Time-stamped signatures (Cades_T and above) are decoded as detached CMS over
 * the snapshot's PDF. Their validity dates come from the timestamp certificate, not the signer's
 * certificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Ascon.Pilot.SDK;
using CryptoProvider.CryptoAPI;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using PdfStamper.Models;

namespace PdfStamper
{
    class CertificateReader
    {
        /// <summary>
        /// Supplies the streams for both the signature files and the PDF content; it is injected
        /// once and shared by every read in this class.
        /// </summary>
        private readonly IFileProvider _fileProvider;

        public CertificateReader(IFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        public IEnumerable<ISignatureRequest> GetSignatureRequests(IDataObject document, DateTime documentVersion)
        {
            // A null snapshot means the version has no files, so there is nothing to filter and an
            // empty sequence is returned.
            var files = Tools.GetFilesSnapshot(document, documentVersion);

            if (files == null) return Array.Empty<ISignatureRequest>();

            // The result is lazy, so each enumeration re-runs the filters over the snapshot
            // captured here.
            return files.Files.SelectMany(x => x.SignatureRequests)
                .Where(y => y.Signs.Any())
                .Where(x => x.LastSignCadesType != CadesType.NotCades && x.LastSignCadesType != CadesType.Cades_BES);
        }

        public IEnumerable<CertificateInfo> GetInfosForStamps(IDataObject document, DateTime documentVersion)
        {
            // The snapshot is fetched here as well as inside GetSignatureRequests because the same
            // file list is searched below for the signature file and the PDF.
            var files = Tools.GetFilesSnapshot(document, documentVersion);

            if (files == null) return Array.Empty<CertificateInfo>();

            var signatureRequests = GetSignatureRequests(document, documentVersion).ToList();

            if (!signatureRequests.Any()) return Array.Empty<CertificateInfo>();

            var result = new List<CertificateInfo>();

            foreach (var signatureRequest in signatureRequests)
            {
                // Only the most recent sign of a request is stamped; earlier signs in the list are
                // ignored.
                var signFileId = signatureRequest.Signs.LastOrDefault();
                if (string.IsNullOrEmpty(signFileId)) continue;

                // Guid.Parse throws FormatException if the sign id is not a GUID, and a file with
                // that id is skipped unless its name ends with the signature extension.
                var signFile = files.Files.FirstOrDefault(x => x.Id.Equals(Guid.Parse(signFileId)) && x.Name.EndsWith(Constants.SIG_EXTENSION));
                if (signFile == null) continue;

                // This relies on the CadesType enum order, so Cades_T and every later type take
                // the time-stamp path.
                if (signatureRequest.LastSignCadesType >= CadesType.Cades_T)
                {
                    // The first file whose name ends in .pdf, ignoring case, is used as the signed
                    // content for detached verification data.
                    using (var docStream = _fileProvider.OpenRead(files.Files.FirstOrDefault(
                        x => x.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))))
                    {
                        result.Add(GetCadesTCertInfo(signFile, signatureRequest, docStream));
                    }
                }
                else
                {
                    using (var fileStream = _fileProvider.OpenRead(signFile))
                    {
                        // On this path the signature file's bytes are loaded directly as a
                        // certificate, and its own NotBefore and NotAfter become the stamp dates.
                        using (var cert = new X509Certificate2(Tools.StreamToArray(fileStream)))
                        {
                            result.Add(new CertificateInfo
                            {
                                Id = signFileId,
                                SignerRole = signatureRequest.Role,
                                Subject = GetCN(cert.Subject),
                                Thumbprint = cert.Thumbprint,
                                ValidFrom = cert.NotBefore.ToShortDateString(),
                                ValidTo = cert.NotAfter.ToShortDateString()
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The signature file holds base64 text that decodes to a detached CMS message, so the PDF
        /// bytes must be passed in as the content. Only the first signer is read.
        /// </summary>
        private CertificateInfo GetCadesTCertInfo(IFile signFile, ISignatureRequest signatureRequest, Stream docStream)
        {
            System.Security.Cryptography.Pkcs.SignerInfo signerInfo;

            using (var signStream = _fileProvider.OpenRead(signFile))
            {
                var signature = ConvertFromBase64(signStream);

                // Passing true marks the CMS as detached; Decode only parses the message and does
                // not check the signature against the content.
                var signedCms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(Tools.StreamToArray(docStream)), true);
                signedCms.Decode(signature);
                signerInfo = signedCms.SignerInfos[0];
            }

            // The validity period shown on the stamp is that of the time-stamping authority's
            // certificate taken from the signer's timestamp token.
            var timestampCertificate = new Org.BouncyCastle.X509.X509Certificate(Asn1Helper.GetTimeStampCertificate(Asn1Helper.GetTimestampToken(signerInfo)));

            return new CertificateInfo
            {
                Id = signatureRequest.Signs.LastOrDefault(),
                SignerRole = signatureRequest.Role,
                Subject = GetCN(signerInfo.Certificate.Subject),
                Thumbprint = signerInfo.Certificate.Thumbprint,
                ValidFrom = timestampCertificate.NotBefore.ToShortDateString(),
                ValidTo = timestampCertificate.NotAfter.ToShortDateString()
            };
        }

        /// <summary>
        /// The whole stream is read as text before decoding. Disposing the StreamReader also closes
        /// the underlying stream, and FormatException is thrown if the text is not valid base64.
        /// </summary>
        public static byte[] ConvertFromBase64(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return Convert.FromBase64String(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Returns the first CN value, for example "CN=Signer, O=Unit" gives "Signer". A subject
        /// with no CN is returned whole.
        /// </summary>
        private static string GetCN(string subject)
        {
            var match = System.Text.RegularExpressions.Regex.Match(subject, @"CN=([^,]+)");

            return match.Success ? match.Groups[1].Value : subject;

        }
    }
}
