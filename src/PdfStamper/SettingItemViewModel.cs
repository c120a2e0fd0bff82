/*
 * Holds one stamp setting bound to a document type: header text, production role, page choice, X/Y
 * offsets kept as editable strings, a corner position and a stamp image. The constructor fills it
 * either from a stored SettingItemModel or from SettingItemModel.GetDefault(), writing backing
 * fields directly so no listener call fires while it is being built. After that, each public
 * setter except Image's raises a change notification and then calls
 * ISettingListener.OnSettingsChanged, so the listener can save after every edit. The image is kept
 * twice: as raw bytes in Icon and as a decoded Bitmap that this instance owns and releases in
 * Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Controls;
using Ascon.Pilot.SDK.Controls.Commands;
using Microsoft.Win32;
using PdfStamper.Models;
using Point = System.Windows.Point;

namespace PdfStamper
{
    public class SettingItemViewModel : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Not readonly because the DocType setter can replace the type after construction.
        /// </summary>
        private IType _docType;
        private readonly ISettingListener _settingListener;
        private readonly DelegateCommand _selectImageCommand;
        /// <summary>
        /// Raw image file bytes, as loaded from the model or read from disk; this is the value
        /// copied into the saved model, while _image is only its decoded form.
        /// </summary>
        private byte[] _icon;
        /// <summary>
        /// Owned GDI+ bitmap decoded from _icon; it is replaced only through the Image setter,
        /// which disposes the previous one.
        /// </summary>
        private Bitmap _image;
        private string _stampHeader;
        private string _productionRole;
        /// <summary>
        /// The offsets and page number are stored as text; they are turned back into integers with
        /// int.Parse when the settings are saved.
        /// </summary>
        private string _xOffsetStr;
        private string _yOffsetStr;
        private string _xOffsetStrPrevious;
        private string _yOffsetStrPrevious;
        /// <summary>
        /// At most one of the four corner flags is set by the constructor, matching
        /// SelectedPosition.
        /// </summary>
        private bool _leftBottomCornerButtonChecked;
        private bool _leftTopCornerButtonChecked;
        private bool _rightBottomCornerButtonChecked;
        private bool _rightTopCornerButtonChecked;
        private string _pageNumber;
        private bool _isOnLastPage;

        /// <summary>
        /// A null model gives a new setting with default values and no image.
        /// </summary>
        public SettingItemViewModel(IType docType, ISettingListener settingListener, SettingItemModel model = null)
        {
            _docType = docType;
            _settingListener = settingListener;
            _selectImageCommand = new DelegateCommand(ShowDialog);
            if (model == null)
            {
                SetDefaults();
            }
            else
            {
                FillWithData(model);
            }
        }

        public ICommand SelectImageCommand => _selectImageCommand;

        /// <summary>
        /// Changes only when a corner flag becomes true. Clearing a flag leaves the old position in
        /// place, and no change notification is raised for this property.
        /// </summary>
        public Position SelectedPosition { get; private set; }

        public IType DocType
        {
            get { return _docType; }
            set
            {
                _docType = value;
                NotifyOfPropertyChange(nameof(DocType));
                _settingListener.OnSettingsChanged();
            }
        }

        public byte[] Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
                _settingListener.OnSettingsChanged();
            }
        }

        public Bitmap Image
        {
            get { return _image; }
            set
            {
                // Disposes the old bitmap before replacing it so its GDI+ handle is not leaked.
                // This setter never calls the listener, because the saved value is the Icon bytes.
                _image?.Dispose();
                _image = value;
                // Only Thumbnail is announced, so bound views rebuild the derived image; no
                // notification is raised for Image itself.
                NotifyOfPropertyChange(nameof(Thumbnail));
            }
        }

        /// <summary>
        /// Rebuilt on every read: Image is encoded to PNG in memory and loaded into a WPF
        /// BitmapImage. Returns null while there is no image.
        /// </summary>
        public BitmapImage Thumbnail
        {
            get
            {
                if (Image == null)
                    return null;

                using (var ms = new MemoryStream())
                {
                    Image.Save(ms, ImageFormat.Png);
                    ms.Position = 0;
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    // OnLoad makes EndInit read the whole stream at once, so the MemoryStream can
                    // be disposed when the using block ends.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    // Freezing makes the image read-only and usable from threads other than the
                    // one that created it.
                    bi.Freeze();
                    return bi;
                }
            }
        }

        public string StampHeader
        {
            get { return _stampHeader; }
            set
            {
                _stampHeader = value;
                NotifyOfPropertyChange(nameof(StampHeader));
                _settingListener.OnSettingsChanged();
            }
        }

        public string ProductionRole
        {
            get { return _productionRole; }
            set
            {
                _productionRole = value;
                NotifyOfPropertyChange(nameof(ProductionRole));
                _settingListener.OnSettingsChanged();
            }
        }

        public string XOffsetStr
        {
            get { return _xOffsetStr; }
            set
            {
                _xOffsetStr = value;
                NotifyOfPropertyChange(nameof(XOffsetStr));
                _settingListener.OnSettingsChanged();
            }
        }

        public string YOffsetStr
        {
            get { return _yOffsetStr; }
            set
            {
                _yOffsetStr = value;
                NotifyOfPropertyChange(nameof(YOffsetStr));
                _settingListener.OnSettingsChanged();
            }
        }

        public string PageNumber
        {
            get { return _pageNumber; }
            set
            {
                _pageNumber = value;
                NotifyOfPropertyChange(nameof(PageNumber));
                _settingListener.OnSettingsChanged();
            }
        }

        public bool IsOnLastPage
        {
            get { return _isOnLastPage; }
            set
            {
                _isOnLastPage = value;
                NotifyOfPropertyChange(nameof(IsOnLastPage));
                _settingListener.OnSettingsChanged();
            }
        }

        public string XOffsetStrPrevious
        {
            get { return _xOffsetStrPrevious; }
            set
            {
                _xOffsetStrPrevious = value;
                NotifyOfPropertyChange(nameof(XOffsetStrPrevious));
                _settingListener.OnSettingsChanged();
            }
        }

        public string YOffsetStrPrevious
        {
            get { return _yOffsetStrPrevious; }
            set
            {
                _yOffsetStrPrevious = value;
                NotifyOfPropertyChange(nameof(YOffsetStrPrevious));
                _settingListener.OnSettingsChanged();
            }
        }

        public bool LeftBottomCornerButtonChecked
        {
            get { return _leftBottomCornerButtonChecked; }
            set
            {
                // The equality guard skips redundant notifications and save calls when the bound
                // value is set again unchanged.
                if (_leftBottomCornerButtonChecked == value) return;
                _leftBottomCornerButtonChecked = value;
                // Only a true value changes SelectedPosition; when the user picks another corner,
                // that button's own setter records the new position.
                if (value) SelectedPosition = Position.LeftBottom;
                NotifyOfPropertyChange(nameof(LeftBottomCornerButtonChecked));
                _settingListener.OnSettingsChanged();
            }
        }

        public bool LeftTopCornerButtonChecked
        {
            get { return _leftTopCornerButtonChecked; }
            set
            {
                if (_leftTopCornerButtonChecked == value) return;
                _leftTopCornerButtonChecked = value;
                if(value) SelectedPosition = Position.LeftTop;
                NotifyOfPropertyChange(nameof(LeftTopCornerButtonChecked));
                _settingListener.OnSettingsChanged();
            }
        }

        public bool RightTopCornerButtonChecked
        {
            get { return _rightTopCornerButtonChecked; }
            set
            {
                if (_rightTopCornerButtonChecked == value) return;
                _rightTopCornerButtonChecked = value;
                if (value) SelectedPosition = Position.RightTop;
                NotifyOfPropertyChange(nameof(RightTopCornerButtonChecked));
                _settingListener.OnSettingsChanged();
            }
        }

        public bool RightBottomCornerButtonChecked
        {
            get { return _rightBottomCornerButtonChecked; }
            set
            {
                if (_rightBottomCornerButtonChecked == value) return;
                _rightBottomCornerButtonChecked = value;
                if (value) SelectedPosition = Position.RightBottom;
                NotifyOfPropertyChange(nameof(RightBottomCornerButtonChecked));
                _settingListener.OnSettingsChanged();
            }
        }

        /// <summary>
        /// Writes fields instead of properties so that building from stored data does not trigger a
        /// save. For example, OffsetX 15 becomes the text "15".
        /// </summary>
        private void FillWithData(SettingItemModel model)
        {
            // The image is decoded first; this raises a Thumbnail notification but makes no
            // listener call.
            SetIcon(model.Image);
            _stampHeader = model.StampHeader;
            _productionRole = model.ProductionRole;
            _xOffsetStr = model.OffsetX.ToString();
            _yOffsetStr = model.OffsetY.ToString();
            _isOnLastPage = model.IsOnLastPage;
            _pageNumber = model.PageNumber.ToString();
            _xOffsetStrPrevious = model.OffsetPreviousX.ToString();
            _yOffsetStrPrevious = model.OffsetPreviousY.ToString();
            SelectedPosition = model.Position;
            // Sets the one flag that matches the stored position. Any other Position value throws
            // ArgumentOutOfRangeException, so the constructor fails for that model.
            switch (model.Position)
            {
                case Position.LeftBottom:
                    _leftBottomCornerButtonChecked = true;
                    break;
                case Position.LeftTop:
                    _leftTopCornerButtonChecked = true;
                    break;
                case Position.RightBottom:
                    _rightBottomCornerButtonChecked = true;
                    break;
                case Position.RightTop:
                    _rightTopCornerButtonChecked = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Leaves _icon and _image null, so a new setting starts without an image and Thumbnail
        /// returns null.
        /// </summary>
        private void SetDefaults()
        {
            var @default = SettingItemModel.GetDefault();
            _stampHeader = @default.StampHeader;
            _productionRole = @default.ProductionRole;
            SelectedPosition = @default.Position;
            _xOffsetStr = @default.OffsetX.ToString();
            _yOffsetStr = @default.OffsetY.ToString();
            _isOnLastPage = @default.IsOnLastPage;
            _pageNumber = @default.PageNumber.ToString();
            _xOffsetStrPrevious = @default.OffsetPreviousX.ToString();
            _yOffsetStrPrevious = @default.OffsetPreviousY.ToString();

            // Each flag is the result of a comparison. An unrecognised default position leaves all
            // four false instead of throwing as FillWithData does.
            _leftTopCornerButtonChecked = @default.Position == Position.LeftTop;
            _leftBottomCornerButtonChecked = @default.Position == Position.LeftBottom;
            _rightTopCornerButtonChecked = @default.Position == Position.RightTop;
            _rightBottomCornerButtonChecked = @default.Position == Position.RightBottom;
        }

        private void ShowDialog()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".png",
                Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg|JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg"
            };

            // ShowDialog returns bool?; only true means a file was chosen, while false or null
            // leaves the setting unchanged.
            if (openFileDialog.ShowDialog() == true)
            {                
                // SetIcon writes _icon directly instead of going through the Icon setter, so the
                // save is requested explicitly on the next line.
                SetIcon(File.ReadAllBytes(openFileDialog.FileName));
                _settingListener.OnSettingsChanged();
            }
        }

        /// <summary>
        /// Stores the bytes and decodes them into Image. A null array returns before decoding, so
        /// Image is not touched.
        /// </summary>
        private void SetIcon(byte[] icon)
        {
            _icon = icon;
            if (icon == null)
                return;

            using (var ms = new MemoryStream(Icon))
            using (var bitmap = new Bitmap(ms))
            {
                // The bitmap is copied because a GDI+ Bitmap built from a stream needs that stream
                // for its whole lifetime; the copy lets the stream and the temporary bitmap be
                // disposed right away.
                Image = new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Releases only the decoded bitmap; the Icon bytes stay. Setting _image to null makes a
        /// second call harmless.
        /// </summary>
        public void Dispose()
        {
            _image?.Dispose();
            _image = null;
        }
    }
}
