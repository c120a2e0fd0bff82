/*
 * Extends the base placement settings with a user-chosen image and a header text for the signature
 * stamp. The constructor loads either the default model or a given one. Image bytes are kept in
 * _icon and decoded into a Bitmap that this view model owns. Thumbnail re-encodes that bitmap as a
 * PNG BitmapImage for display, and Dispose releases the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ascon.Pilot.SDK.Controls.Commands;
using Microsoft.Win32;
using PdfStamper.Models;

namespace PdfStamper.ViewModels
{
    public class SignatureSettingViewModel : BaseSettingViewModel, IDisposable
    {
        /// <summary>
        /// A separate reference to the same listener passed to the base, whose field is private.
        /// </summary>
        readonly ISettingListener _settingListener;
        readonly DelegateCommand _selectImageCommand;
        byte[] _icon;
        Bitmap _image;
        string _stampHeader;

        public SignatureSettingViewModel(ISettingListener settingListener, SignatureSettingModel model = null) : 
            base(settingListener)
        {
            _settingListener = settingListener;

            _selectImageCommand = new DelegateCommand(ShowDialog);

            // A null model means defaults; the default path sets no icon, so Image and Thumbnail
            // stay null.
            if (model == null)
            {
                SetDefaults();
                return;
            }

            FillWithData(model);
        }

        void FillWithData(SignatureSettingModel model)
        {
            FillBaseWithData(model);

            SetIcon(model.Image);
            _stampHeader = model.StampHeader;
        }
        void SetDefaults()
        {
            var defaultModel = SignatureSettingModel.GetDefault();
            SetBaseDefaults(defaultModel);
            _stampHeader = defaultModel.StampHeader;
        }
        void ShowDialog()
        {
            var fileDialog = new OpenFileDialog
            {
                DefaultExt = ".png",
                Filter =
                    "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg|JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg"
            };
            if (fileDialog.ShowDialog() == true)
            {
                // SetIcon writes the field directly, so the listener is called here to report the
                // new image.
                SetIcon(File.ReadAllBytes(fileDialog.FileName));
                _settingListener.OnSettingsChanged();
            }
        }
        /// <summary>
        /// Null bytes clear _icon but leave the current Image in place. The decoded bitmap is
        /// copied because a GDI+ bitmap needs its source stream alive; the copy lets the stream and
        /// the temporary bitmap be disposed.
        /// </summary>
        void SetIcon(byte[] icon)
        {
            _icon = icon;
            if (icon == null) return;
            using (var ms = new MemoryStream(Icon))
            using (var bitmap = new Bitmap(ms))
            {
                Image = new Bitmap(bitmap);
            }
        }

        public ICommand SelectImageCommand => _selectImageCommand;
        public byte[] Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                NotifyOfPropertyChange(() => Icon);
                _settingListener.OnSettingsChanged();
            }
        }
        /// <summary>
        /// The previous bitmap is disposed on replace, so no other holder may keep using it; the
        /// change is raised for Thumbnail, the property the view shows.
        /// </summary>
        public Bitmap Image
        {
            get => _image;
            set
            {
                _image?.Dispose();
                _image = value;
                NotifyOfPropertyChange(() => Thumbnail);
            }
        }
        /// <summary>
        /// Re-encodes on each read. OnLoad reads the whole stream during EndInit so the
        /// MemoryStream can be disposed, and Freeze lets the image cross threads.
        /// </summary>
        public BitmapImage Thumbnail
        {
            get
            {
                if (Image == null) return null;
                using (var ms = new MemoryStream())
                {
                    Image.Save(ms, ImageFormat.Png);
                    ms.Position = 0;
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = ms;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
        }
        public string StampHeader
        {
            get => _stampHeader;
            set
            {
                _stampHeader = value;
                NotifyOfPropertyChange(() => StampHeader);
                _settingListener.OnSettingsChanged();
            }
        }

        /// <summary>
        /// Returns the localized signature stamp tab header as the display text.
        /// </summary>
        public override string ToString()
        {
            return Properties.Resources.SignatureStampTabItemHeader;
        }
        /// <summary>
        /// Frees only the bitmap; the raw Icon bytes and other settings remain.
        /// </summary>
        public void Dispose()
        {
            _image?.Dispose();
            _image = null;
        }
    }
}
