/*
 * Gives the stamping and settings tests a real document folder and a PdfStamper wired to it. The
 * constructor writes a two-page doc.pdf, one signed <role>.sig per role and settings.json. Only
 * then does it build FolderHost, which reads the folder once, and pass that host as all four of
 * PdfStamper's imports. Static helpers give the setting fixtures, their JSON, the id a role's
 * stamp gets, and a list of the annotations in a stamped PDF. Dispose removes the folder together
 * with any files PdfStamper wrote into it.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using PdfStamper.Models;
using Xunit;
using PilotHost;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace PdfStamper.Tests
{
    // A document folder as the example host reads it, with PdfStamper created as Pilot creates it:
    // a PDF, a CAdES-T signature a role, settings.json.
    class TestDocument : IDisposable
    {
        public const string TypeName = "drawing";
        /// <summary>
        /// 77 × 25 mm in points. Annotations asserts that every stamp has this size.
        /// </summary>
        public static readonly double StampWidth = XUnit.FromMillimeter(77).Point, StampHeight = XUnit.FromMillimeter(25).Point;

        static readonly SecureRandom Random = new SecureRandom();
        /// <summary>
        /// Each instance gets its own folder under the temp path, so tests do not share files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly FolderHost Host;
        public readonly PdfStamper Stamper;

        public TestDocument(string settings, string[] roles)
        {
            Directory.CreateDirectory(Folder);
            var pdf = MakePdf(2);
            File.WriteAllBytes(Path.Combine(Folder, "doc.pdf"), pdf);
            foreach (var role in roles)
                File.WriteAllText(Path.Combine(Folder, role + ".sig"), Sign(pdf, role));
            File.WriteAllText(Path.Combine(Folder, FolderHost.SettingsFile), settings);
            // The host must come after every file is written, since FolderHost lists the folder
            // only in its constructor.
            Host = new FolderHost(Folder, TypeName);
            Stamper = new PdfStamper(Host, Host, Host, Host);
            // Until SettingsKey is set, GetCommonSettingValue returns nothing. It has to match the
            // key PdfStamper asks for.
            Host.SettingsKey = Stamper.Key;
        }

        public TestDocument(params string[] roles) : this(Settings(Signature(), Production()), roles) { }

        // Signature stamp: page 1, 10 mm from the left and 20 mm from the top; each next one 5 mm right, 30 mm down.
        public static SignatureSettingModel Signature() => new SignatureSettingModel
        {
            StampHeader = "Header", Position = Position.LeftTop, OffsetX = 10, OffsetY = 20, PageNumber = 1,
            OffsetPreviousX = 5, OffsetPreviousY = 30, PutStamp = true
        };

        // Into-production stamp: last page, 100 mm from the right and 80 mm from the bottom.
        public static IntoProductionSettingModel Production() => new IntoProductionSettingModel
        {
            ProductionRole = "Production", Position = Position.RightBottom, OffsetX = 100, OffsetY = 80, PageNumber = 1,
            IsOnLastPage = true, OffsetPreviousY = 30, PutStamp = true
        };

        /// <summary>
        /// The dictionary key is TypeName, the type name FolderHost gives the document, so the
        /// settings apply to it.
        /// </summary>
        public static string Settings(params BaseSettingModel[] models) =>
            Serializing.Serializer.SerializeSettings(new Dictionary<string, List<BaseSettingModel>> { [TypeName] = models.ToList() });

        /// <summary>
        /// FolderHost gives each file the MD5 of its name as its Id, and puts the .sig file's Id
        /// into that role's request as its sign. Tests expect the stamp's /NM to be that same id.
        /// </summary>
        public static string StampId(string role) => FolderHost.IdOf(role + ".sig").ToString();

        public PdfDocument Stamp(PdfStamperMode mode)
        {
            // The stream is not disposed, because the PdfDocument returned below reads from it.
            var stream = new MemoryStream();
            using (var pdf = Host.OpenRead(Host.Document.ActualFileSnapshot.Files.First(f => f.Name == "doc.pdf")))
                pdf.CopyTo(stream);
            // AddStamps reads the PDF from the start and leaves the stamped PDF in the same
            // stream. That PDF is read back from position 0.
            stream.Position = 0;
            Stamper.AddStamps(stream, mode, Host.Context);
            stream.Position = 0;
            return PdfReader.Open(stream, PdfDocumentOpenMode.Import);
        }

        // Each rubber-stamp annotation: page index, /NM, and its top left corner from the page's top left, in points.
        public static List<(int Page, string Id, double X, double Y)> Annotations(PdfDocument pdf)
        {
            var result = new List<(int, string, double, double)>();
            for (var i = 0; i < pdf.PageCount; i++)
                foreach (var annotation in pdf.Pages[i].Annotations.Cast<PdfAnnotation>())
                {
                    var rect = annotation.Rectangle;
                    Assert.Equal(StampWidth, rect.Width, 2);
                    Assert.Equal(StampHeight, rect.Height, 2);
                    // PDF rectangles count up from the page's bottom, and Y2 is the top edge. The
                    // page height minus Y2 gives the top edge's distance from the top. For
                    // example, a top edge at 785.31 on an 842-point page gives 56.69. Rounding to
                    // 2 places matches Mm.
                    result.Add((i, annotation.Elements.GetString("/NM"), Math.Round(rect.X1, 2), Math.Round(pdf.Pages[i].Height.Point - rect.Y2, 2)));
                }
            return result;
        }

        /// <summary>
        /// One millimetre is 72 / 25.4 points, so Mm(10) = 28.35.
        /// </summary>
        public static double Mm(double mm) => Math.Round(XUnit.FromMillimeter(mm).Point, 2);

        public static byte[] MakePdf(int pages)
        {
            using (var document = new PdfDocument())
            using (var stream = new MemoryStream())
            {
                for (var i = 0; i < pages; i++)
                    document.AddPage();
                document.Save(stream);
                return stream.ToArray();
            }
        }

        // A detached CMS signature of the PDF with a signature timestamp whose token carries the TSA
        // certificate in id-aa-ets-certValues, base64 text as Pilot stores it.
        public static string Sign(byte[] pdf, string signer)
        {
            var key = NewKey();
            // A self-signed certificate: issuer and subject are both the same name, and it is
            // signed with its own key.
            var cert = NewCertificate("CN=" + signer, key, null);
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(key.Private, cert, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { cert }));
            // false leaves the PDF out of the CMS, giving a detached SHA-256 signature.
            var signed = generator.Generate(new CmsProcessableByteArray(pdf), false);
            var signerInfo = signed.GetSignerInfos().GetSigners().First();

            var tsaKey = NewKey();
            // The timestamp generator wants its certificate to carry the timestamping extended key
            // usage, which NewCertificate marks critical.
            var tsaCert = NewCertificate("CN=TSA", tsaKey, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            var certValues = new CmsAttribute(PkcsObjectIdentifiers.IdAAEtsCertValues, new DerSet((Asn1Encodable)new DerSequence(tsaCert.CertificateStructure)));
            // certValues goes into the token's unsigned attributes; no signed attributes are
            // added.
            var tsGenerator = new TimeStampTokenGenerator(tsaKey.Private, tsaCert, TspAlgorithms.Sha256, "1.2.3.4", null,
                new AttributeTable(new Asn1EncodableVector(certValues)));
            // A signature timestamp covers the signer's signature value, so the request's imprint
            // is that value's SHA-256.
            var request = new TimeStampRequestGenerator().Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA256", signerInfo.GetSignature()));
            var token = tsGenerator.Generate(request, BigInteger.One, DateTime.UtcNow);

            var tokenAttribute = new CmsAttribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token.GetEncoded())));
            // ReplaceUnsignedAttributes and ReplaceSigners each return a new object. Without both
            // reassignments, the encoded signature would carry no timestamp.
            signerInfo = SignerInformation.ReplaceUnsignedAttributes(signerInfo, new AttributeTable(new Asn1EncodableVector(tokenAttribute)));
            signed = CmsSignedData.ReplaceSigners(signed, new SignerInformationStore(signerInfo));
            // The DER encoding of the whole CMS, as base64 text.
            return Convert.ToBase64String(signed.GetEncoded());
        }

        static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 1024));
            return generator.GenerateKeyPair();
        }

        static X509Certificate NewCertificate(string name, AsymmetricCipherKeyPair key, ExtendedKeyUsage usage)
        {
            var generator = new X509V3CertificateGenerator();
            // Random.Next's upper bound is exclusive, so the serial lies from 1 to int.MaxValue -
            // 1 and is never zero or negative.
            generator.SetSerialNumber(BigInteger.ValueOf(Random.Next(1, int.MaxValue)));
            generator.SetIssuerDN(new X509Name(name));
            generator.SetSubjectDN(new X509Name(name));
            generator.SetNotBefore(new DateTime(2026, 1, 1));
            generator.SetNotAfter(new DateTime(2031, 1, 1));
            generator.SetPublicKey(key.Public);
            if (usage != null)
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, true, usage);
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", key.Private));
        }

        /// <summary>
        /// Recursive, so it also deletes the files PdfStamper wrote through Apply.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }
}
