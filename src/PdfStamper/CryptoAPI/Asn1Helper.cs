/*
 * Reads CAdES details out of CMS signatures. It takes the signing time from a signer's signed
 * attributes, the embedded signature timestamp token from its unsigned attributes, and the first
 * certificate from that token's certificate-values attribute. It also ranks a signature into a
 * CadesType level by which unsigned attributes are present. The first two methods take the .NET
 * Pkcs SignerInfo, while the classification parses the raw signature bytes with BouncyCastle.
 */
using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using Ascon.Pilot.SDK;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using SignerInfo = System.Security.Cryptography.Pkcs.SignerInfo;

namespace CryptoProvider.CryptoAPI
{
    class Asn1Helper
    {
        /// <summary>
        /// Returns null when there are no signed attributes or no attribute carries the PKCS#9
        /// signing-time OID; otherwise only the first value of the first match is decoded.
        /// </summary>
        public static DateTime? GetSignDate(SignerInfo signerInfo)
        {
            if (signerInfo.SignedAttributes == null)
                return null;

            // The OID is compared as a dotted string because CryptographicAttributeObject exposes
            // Oid.Value as a string.
            var signingTimeOid = PkcsObjectIdentifiers.Pkcs9AtSigningTime.ToString();

            foreach (System.Security.Cryptography.CryptographicAttributeObject attr in signerInfo.SignedAttributes)
            {
                if (attr.Oid.Value == signingTimeOid)
                {
                    return new Pkcs9SigningTime(attr.Values[0].RawData).SigningTime;
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps the first value of the first signature-timestamp attribute as CMS SignedData and
        /// parses it as a TimeStampToken; returns null when no attribute matches.
        /// </summary>
        public static TimeStampToken GetTimestampToken(SignerInfo signerInfo)
        {
            foreach (System.Security.Cryptography.CryptographicAttributeObject attr in signerInfo.UnsignedAttributes)
            {
                if (attr.Oid.Value == PkcsObjectIdentifiers.IdAASignatureTimeStampToken.Id)
                {
                    return new TimeStampToken(new CmsSignedData(attr.Values[0].RawData));
                }
            }

            return null;
        }

        /// <summary>
        /// First() throws InvalidOperationException when the token has no certificate-values
        /// attribute, and the casts throw if the value is not a sequence; the first sequence
        /// element is returned in its encoded form.
        /// </summary>
        public static byte[] GetTimeStampCertificate(TimeStampToken token)
        {
            return ((Asn1Sequence)((Attribute)token.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsCertValues).First())
                .AttrValues[0])[0]
                .GetEncoded();
        }


        /// <summary>
        /// Only the first signer of the parsed SignedData is ranked, and First() throws when the
        /// signature has no signers.
        /// </summary>
        public static CadesType GetCadesType(byte[] signature, bool isSelfSigned)
        {
            return GetCadesType(new CmsSignedData(signature).GetSignerInfos().GetSigners().First(), isSelfSigned);
        }


        /// <summary>
        /// Each level tests the presence of more unsigned attributes, and a later assignment
        /// replaces an earlier one. Example: a timestamp plus certificate and revocation refs, but
        /// no values, gives Cades_C, then Cades_XL1, and returns at the early exit.
        /// </summary>
        static CadesType GetCadesType(SignerInformation signerInfo, bool isSelfSignedCertificate)
        {
            // Without any unsigned attributes the result stays Cades_BES.
            CadesType cadesType = CadesType.Cades_BES;
            bool hasSimpleCertificateInTimeStampToken = true;

            if (signerInfo.UnsignedAttributes == null)
                return cadesType;

            // A lifted comparison of a null Count with 0 is false, so a null result from GetAll
            // counts as absent.
            bool hasSignaturePolicyID = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsSigPolicyID)?.Count > 0;
            var signatureTimestampAttrs = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAASignatureTimeStampToken);
            bool hasSignatureTimestamp = hasSimpleCertificateInTimeStampToken && signatureTimestampAttrs != null && signatureTimestampAttrs.Count > 0;
            cadesType = hasSignatureTimestamp && hasSignaturePolicyID ? CadesType.Cades_T : cadesType;

            cadesType = hasSignatureTimestamp ? CadesType.Cades_C : cadesType;

            var certificateRefsAttrs = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsCertificateRefs);
            var revocationRefsAttrs = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsRevocationRefs);

            // The XL1 level needs the signature timestamp plus both the certificate-refs and
            // revocation-refs attributes.
            bool hasCompleteValidationRefs = hasSignatureTimestamp && revocationRefsAttrs?.Count > 0 && certificateRefsAttrs?.Count > 0;
            cadesType = hasCompleteValidationRefs ? CadesType.Cades_XL1 : cadesType;

            bool hasCertificateValues = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsCertValues)?.Count > 0;
            bool hasRevocationValues = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsRevocationValues)?.Count > 0;

            bool hasCertificateValuesAndRevocationValues = hasCompleteValidationRefs && hasRevocationValues && hasCertificateValues;

            // Without both value attributes the result cannot go past Cades_XL1, so the timestamp
            // checks below are skipped.
            if (!hasCertificateValuesAndRevocationValues)
                return cadesType;

            var escTimestampV1Attrs = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsEscTimeStamp);
            bool hasEscTimestampV1 = hasCertificateValuesAndRevocationValues && escTimestampV1Attrs?.Count > 0;

            cadesType = hasCertificateValuesAndRevocationValues && escTimestampV1Attrs?.Count > 0 ? CadesType.Cades_XL2 : cadesType;

            var certCrlTimestamp = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsCertCrlTimestamp);
            bool hasCertCrlTimestamp = hasCertificateValuesAndRevocationValues && certCrlTimestamp?.Count > 0;
            cadesType = hasCertificateValuesAndRevocationValues && certCrlTimestamp?.Count > 0 ? CadesType.Cades_X1 : cadesType;

            var archiveTimestampV2Attrs = signerInfo.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsArchiveTimestamp);
            bool hasArchiveTimestampV2 = archiveTimestampV2Attrs?.Count > 0;
            // Cades_A needs an archive timestamp together with an ESC or cert-CRL timestamp;
            // otherwise the previous level is kept.
            cadesType = (hasEscTimestampV1 || hasCertCrlTimestamp) && hasArchiveTimestampV2 ? CadesType.Cades_A : cadesType;
            return cadesType; 
        }
    }
}
