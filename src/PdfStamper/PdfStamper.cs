/*
 * Adds signature stamps to PDF documents and exposes the settings editor that configures them.
 * CanAddStamps and AddStamps both rely on CertificateReader for signature data and on per-type
 * settings read from common personal settings as JSON. For each certificate, AddStamps chooses an
 * into-production stamp when the signer role matches the configured production role, and a
 * signature stamp otherwise. Each stamp goes either at a position saved earlier for that stamp id
 * or at a running position. That running position starts from the configured corner and offset and
 * moves by the "offset previous" values after each stamp. OnStampPositionChanged saves a moved
 * stamp's position as a file in the document snapshot, and later AddStamps calls read it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme.Controls;
using PdfSharp.Drawing;
using PdfStamper.Extensions;
using PdfStamper.Models;
using PdfStamper.Serializing;
using PdfStamper.ViewModels;

namespace PdfStamper
{
    /// <summary>
    /// The class is exported under both contracts, so one instance serves as the stamper and as the
    /// settings feature.
    /// </summary>
    [Export(typeof(IPdfStamper))]
    [Export(typeof(ISettingsFeature2))]
    public class PdfStamper : IPdfStamper, ISettingsFeature2
    {
        private readonly IObjectModifier _modifier;
        private readonly IFileProvider _fileProvider;
        private readonly IPersonalSettings _personalSettings;
        private readonly IObjectsRepository _repository;
        /// <summary>
        /// Set only through SetValueProvider, and each new settings view model in Editor uses it.
        /// </summary>
        private ISettingValueProvider _settingValueProvider;
        private readonly CertificateReader _certificateReader;
        private ViewModels.SettingsViewModel _settingsViewModel;
        /// <summary>
        /// The fixed stamp size is 77 × 25 mm in PDF points, about 218.3 × 70.9 pt at 72 pt per
        /// inch.
        /// </summary>
        private readonly XSize _stampSize = new XSize(XUnit.FromMillimeter(77).Point, XUnit.FromMillimeter(25).Point);

        [ImportingConstructor]
        public PdfStamper(IObjectModifier modifier, IFileProvider fileProvider, IPersonalSettings personalSettings, IObjectsRepository repository)
        {
            _modifier = modifier;
            _fileProvider = fileProvider;
            _personalSettings = personalSettings;
            _repository = repository;
            _certificateReader = new CertificateReader(fileProvider);
        }

        public string Key => Constants.STAMP_FEATURE_KEY;
        public string Title { get => Properties.Resources.StampSettingsFeatureName; }
        public FrameworkElement Editor
        {
            get
            {
                // The previous view model is disposed before a new one replaces it, so only the
                // latest editor's view model stays alive.
                _settingsViewModel?.Dispose();

                _settingsViewModel = new ViewModels.SettingsViewModel(_settingValueProvider, _repository);
                return new SettingsView { DataContext = _settingsViewModel };
            }
        }

        public bool IsValid(string settingsItemValue)
        {
            // Settings with no types at all are rejected. Otherwise errors from every setting of
            // every type are gathered into one message box before returning false.
            var settings = Serializing.Serializer.DeserializeSettings(settingsItemValue);
            if (settings.Count == 0) return false;

            var sb = new StringBuilder();

            foreach (var keyValuePair in settings)
            {
                foreach (var baseSettingModel in keyValuePair.Value)
                {
                    if (!baseSettingModel.IsValid(out var validationError))
                        sb.AppendLine($"Errors in settings for type {keyValuePair.Key}: {validationError}");
                }
            }

            if (sb.Length > 0)
            {
                MessageBox.Show(sb.ToString(), "Errors in settings", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
        }

        public bool CanAddStamps(PdfDocumentContext context)
        {
            #region Проверяем, что сертификат существует

            // Stamps need a document with at least one qualifying signature request, a settings
            // entry keyed by the document's type name, and at least one setting in that entry with
            // PutStamp on.
            if (context.Document == null) return false;

            var signatureRequests = _certificateReader.GetSignatureRequests(context.Document, context.Version);

            if (!signatureRequests.Any()) return false;

            #endregion

            #region Проверяем настройки для типа

            var settings = GetSettings();

            if (!settings.TryGetValue(context.Document.Type.Name, out var typeSettings)) return false;

            #endregion

            return settings.Any() && typeSettings.Any(setting => setting.PutStamp);
        }

        private Dictionary<string, List<BaseSettingModel>> GetSettings()
        {
            // Takes the first non-null common value stored under the stamp feature key and
            // deserializes it into settings grouped by type name.
            var settingJsonString = _personalSettings.GetCommonSettingValue(Constants.STAMP_FEATURE_KEY).FirstOrDefault(x=>x != null);
            return Serializing.Serializer.DeserializeSettings(settingJsonString);
        }

        public void AddStamps(Stream stream, PdfStamperMode mode, PdfDocumentContext context)
        {
            if (context.Document == null) return;

            #region Проверяем, что сертификат существует

            // The certificates are read before the settings, so a document with no stampable
            // signatures returns without touching the stream.
            var certificateInfos = _certificateReader.GetInfosForStamps(context.Document, context.Version).ToList();
            if (!certificateInfos.Any()) return;
            #endregion

            #region Проверяем настройки для типа
            var settings = GetSettings();

            if (!settings.Any()) return;

            var kvp = settings.FirstOrDefault(x => x.Key.Equals(context.Document.Type.Name));
            #endregion


            using (var stampCreator = new StampCreator(stream, mode))
            {
                #region Two stamps

                // These positions live across the whole loop and are passed by ref, so each kind
                // of stamp cascades from the position the previous stamp of that kind left behind.
                StampPosition toProductionStampPosition = null;
                StampPosition signatureStampPosition = null;

                #endregion

                #region inject stamps for signatures

                foreach (var certificateInfo in certificateInfos)
                {
                    // The into-production branch applies only when the signer role matches the
                    // configured production role, ignoring case. Every other certificate,
                    // including those with an empty role, falls through to the signature stamp.
                    if (kvp.Value.First(x => x.SettingType == Models.SettingType.IntoProduction) is IntoProductionSettingModel intoProductionSettingModel && !string.IsNullOrEmpty(certificateInfo.SignerRole) && certificateInfo.SignerRole.Equals(intoProductionSettingModel.ProductionRole, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (intoProductionSettingModel.PutStamp)
                            InjectIntoProductionStamp(context, stampCreator, intoProductionSettingModel, certificateInfo, ref toProductionStampPosition);
                    }
                    else
                    {
                        var signStampSettingModel =
                            kvp.Value.First(x => x.SettingType == Models.SettingType.Signature) as SignatureSettingModel;

                        // A signature setting with PutStamp off skips only this certificate; the
                        // loop carries on with the rest.
                        if (signStampSettingModel != null && !signStampSettingModel.PutStamp) continue;
                        InjectSignatureStamp(context, stampCreator, signStampSettingModel, certificateInfo, ref signatureStampPosition);
                    }
                }

                #endregion

                // The StampCreator was built from this stream, and truncating it before saving
                // stops bytes of the original from trailing after the new output.
                stream.SetLength(0);

                stampCreator.SaveStamps(stream);
            }
        }

        /// <summary>
        /// A stamp with a saved position is drawn there and leaves the running position unchanged.
        /// Otherwise it uses the running position, set from the settings on first use, which then
        /// moves by OffsetPreviousX/Y in millimetres converted to points, for example 80 mm adds
        /// about 226.8 pt.
        /// </summary>
        private void InjectIntoProductionStamp(PdfDocumentContext context, StampCreator stampCreator, BaseSettingModel baseSettingModel,
            CertificateInfo certificateInfo, ref StampPosition toProductionStampPosition)
        {
            var pageNumber = GetPageNumberForStamp(baseSettingModel, stampCreator);
            if (pageNumber < 0) return;

            #region К последнему штампу
            var targetStampPosition = GetExistingStampDataFile(context, certificateInfo.Id);
            #endregion
            // The running position is set up only once, from the page of the first stamp that
            // needs it.
            if (targetStampPosition == null && toProductionStampPosition == null)
            {
                toProductionStampPosition = CalculateFirstStampPositionFromSettings(baseSettingModel, stampCreator.GetPageSize(pageNumber));
            }

            stampCreator.AddToProductionStamp(pageNumber, certificateInfo, targetStampPosition ?? toProductionStampPosition, _stampSize);

            if (targetStampPosition != null) return;
            var offsetX = XUnit.FromMillimeter(baseSettingModel.OffsetPreviousX);
            var offsetY = XUnit.FromMillimeter(baseSettingModel.OffsetPreviousY);

            toProductionStampPosition.X += offsetX.Point;
            toProductionStampPosition.Y += offsetY.Point;
        }

        /// <summary>
        /// Uses the same placement rules as the into-production stamp but with its own running
        /// position, and it also passes the signature settings to the creator.
        /// </summary>
        private void InjectSignatureStamp(PdfDocumentContext context, StampCreator stampCreator,
            SignatureSettingModel signatureSettingModel, CertificateInfo certificateInfo, ref StampPosition signatureStampPosition)
        {
            var pageNumber = GetPageNumberForStamp(signatureSettingModel, stampCreator);
            if (pageNumber < 0) return;

            #region К последнему штампу
            var targetStampPosition = GetExistingStampDataFile(context, certificateInfo.Id);
            #endregion

            if (targetStampPosition == null && signatureStampPosition == null)
            {
                signatureStampPosition = CalculateFirstStampPositionFromSettings(signatureSettingModel, stampCreator.GetPageSize(pageNumber));
            }

            stampCreator.AddSignatureStamp(pageNumber, certificateInfo, targetStampPosition ?? signatureStampPosition, _stampSize, signatureSettingModel);

            if (targetStampPosition != null) return;
            var offsetX = XUnit.FromMillimeter(signatureSettingModel.OffsetPreviousX);
            var offsetY = XUnit.FromMillimeter(signatureSettingModel.OffsetPreviousY);

            signatureStampPosition.X += offsetX.Point;
            signatureStampPosition.Y += offsetY.Point;
        }

        /// <summary>
        /// Returns a zero-based page index, or -1 to skip the stamp. With 5 pages, IsOnLastPage
        /// gives 4, PageNumber 3 gives 2, PageNumber 7 gives -1, and PageNumber 0 also gives -1.
        /// </summary>
        private static int GetPageNumberForStamp(BaseSettingModel setting, StampCreator stampCreator)
        {
            var pageCount = stampCreator.GetPagesCount();
            if (!setting.IsOnLastPage && pageCount < setting.PageNumber)
                return -1;

            return setting.IsOnLastPage ? pageCount - 1 : setting.PageNumber - 1;
        }

        public void OnStampPositionChanged(StampPositionArgs args)
        {
            var files = Tools.GetFilesSnapshot(args.Context.Document, args.Context.Version);
            // The stamp's position file is named after the stamp id plus the signature stamp
            // extension, and GetExistingStampDataFile looks up the same name.
            var stampFile = files.Files.FirstOrDefault(n => n.Name.Equals(args.StampId + Constants.SIGNATURE_STAMP_EXT));
            var builder = _modifier.Edit(args.Context.Document);
            var stream = Tools.GetStreamFromStampData(new StampPosition { X = args.X, Y = args.Y });

            // If a position file already exists it is replaced in place, keeping its id, name and
            // creation time; otherwise a new file is added to the context's version.
            if (stampFile != null)
            {
                builder.ReplaceFileInSnapshot(files.Created, stampFile.Id, stampFile.Name, stream, stampFile.Created, DateTime.Now, DateTime.Now);
            }
            else
            {
                builder.AddFileInSnapshot(args.Context.Version, args.StampId + Constants.SIGNATURE_STAMP_EXT, stream, DateTime.Now, DateTime.Now, DateTime.Now, out var _);
            }

            // The edits made through the builder take effect only when Apply is called.
            _modifier.Apply();
        }

        /// <summary>
        /// Right and bottom positions are measured back from the page edge, so on a 595 pt wide
        /// page an OffsetX of 10 mm (about 28.35 pt) gives X ≈ 566.7. Any other Position value
        /// throws.
        /// </summary>
        private static StampPosition CalculateFirstStampPositionFromSettings(BaseSettingModel baseSettingModel, XSize pageSize)
        {
            var offsetX = XUnit.FromMillimeter(baseSettingModel.OffsetX);
            var offsetY = XUnit.FromMillimeter(baseSettingModel.OffsetY);

            switch (baseSettingModel.Position)
            {
                case Position.LeftTop:
                    return new StampPosition { X = offsetX.Point, Y = offsetY.Point };
                case Position.RightTop:
                    // The XUnit offset is converted implicitly to points when it is subtracted
                    // from the page width.
                    return new StampPosition { X = pageSize.Width - offsetX, Y = offsetY.Point };
                case Position.LeftBottom:
                    return new StampPosition { X = offsetX.Point, Y = pageSize.Height - offsetY };
                case Position.RightBottom:
                    return new StampPosition { X = pageSize.Width - offsetX, Y = pageSize.Height - offsetY };
                default:
                    break;
            }

            throw new ArgumentOutOfRangeException("Position");
        }

        /// <summary>
        /// Returns the position saved by OnStampPositionChanged for this stamp id in the given
        /// version, or null when the snapshot has no such file.
        /// </summary>
        private StampPosition GetExistingStampDataFile(PdfDocumentContext context, string stampId)
        {
            var files = Tools.GetFilesSnapshot(context.Document, context.Version);
            var stampFile = files.Files.FirstOrDefault(n => n.Name.Equals(stampId + Constants.SIGNATURE_STAMP_EXT));

            if (stampFile != null)
            {
                return Serializing.Serializer.DeserializeFromStream(_fileProvider.OpenRead(stampFile));
            }

            return null;
        }
    }
}
