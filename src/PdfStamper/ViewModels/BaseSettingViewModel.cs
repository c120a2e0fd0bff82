/*
 * Holds the placement settings common to a stamp tab: the X/Y offsets, the "previous" offsets, a
 * page number, a last-page flag, a corner position and a put-stamp flag, all bound to the WPF
 * view. Every public setter raises PropertyChanged and then calls the listener's
 * OnSettingsChanged, so each edit is reported. The four corner flags feed SelectedPosition, which
 * follows the last corner set to true. SetBaseDefaults and FillBaseWithData load a model straight
 * into the backing fields, so loading raises no notifications and does not call the listener.
 */
using System;
using Ascon.Pilot.SDK.Controls;
using PdfStamper.Models;

namespace PdfStamper.ViewModels
{
    public class BaseSettingViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Offsets and page number are kept as text, filled from the model's values through
        /// ToString.
        /// </summary>
        string _xOffsetStr;
        string _yOffsetStr;
        string _xOffsetStrPrevious;
        string _yOffsetStrPrevious;
        bool _leftBottomCornerButtonChecked;
        bool _leftTopCornerButtonChecked;
        bool _rightBottomCornerButtonChecked;
        bool _rightTopCornerButtonChecked;
        string _pageNumber;
        bool _isOnLastPage;
        bool _putStamp;
        /// <summary>
        /// Receives OnSettingsChanged after each change made through a public setter.
        /// </summary>
        readonly ISettingListener _settingListener;

        public BaseSettingViewModel(ISettingListener settingListener)
        {
            _settingListener = settingListener;
        }

        /// <summary>
        /// Changed only by a corner setter receiving true or by the two load methods; unchecking a
        /// corner leaves it as it was.
        /// </summary>
        public Position SelectedPosition { get; private set; }
        /// <summary>
        /// Unlike the corner setters, this setter notifies and calls the listener even when the
        /// value is unchanged.
        /// </summary>
        public string XOffsetStr
        {
            get => _xOffsetStr;
            set
            {
                _xOffsetStr = value;
                NotifyOfPropertyChange(() => XOffsetStr);
                _settingListener.OnSettingsChanged();
            }
        }
        public string YOffsetStr
        {
            get => _yOffsetStr;
            set
            {
                _yOffsetStr = value;
                NotifyOfPropertyChange(() => YOffsetStr);
                _settingListener.OnSettingsChanged();
            }
        }
        public string PageNumber
        {
            get => _pageNumber;
            set
            {
                _pageNumber = value;
                NotifyOfPropertyChange(() => PageNumber);
                _settingListener.OnSettingsChanged();
            }
        }
        public bool IsOnLastPage
        {
            get => _isOnLastPage;
            set
            {
                _isOnLastPage = value;
                NotifyOfPropertyChange(() => IsOnLastPage);
                _settingListener.OnSettingsChanged();
            }
        }
        public string XOffsetStrPrevious
        {
            get => _xOffsetStrPrevious;
            set
            {
                _xOffsetStrPrevious = value;
                NotifyOfPropertyChange(() => XOffsetStrPrevious);
                _settingListener.OnSettingsChanged();
            }
        }
        public string YOffsetStrPrevious
        {
            get => _yOffsetStrPrevious;
            set
            {
                _yOffsetStrPrevious = value;
                NotifyOfPropertyChange(() => YOffsetStrPrevious);
                _settingListener.OnSettingsChanged();
            }
        }
        /// <summary>
        /// The equality guard stops repeated sets from notifying. Setting false clears only this
        /// flag and keeps SelectedPosition at LeftBottom.
        /// </summary>
        public bool LeftBottomCornerButtonChecked
        {
            get => _leftBottomCornerButtonChecked;
            set
            {
                if(_leftBottomCornerButtonChecked == value) return;
                _leftBottomCornerButtonChecked = value;
                if(value)
                    SelectedPosition = Position.LeftBottom;
                NotifyOfPropertyChange(() => LeftBottomCornerButtonChecked);
                _settingListener.OnSettingsChanged();
            }
        }
        public bool LeftTopCornerButtonChecked
        {
            get => _leftTopCornerButtonChecked;
            set
            {
                if (_leftTopCornerButtonChecked == value) return;
                _leftTopCornerButtonChecked = value;
                if (value)
                    SelectedPosition = Position.LeftTop;
                NotifyOfPropertyChange(() => LeftTopCornerButtonChecked);
                _settingListener.OnSettingsChanged();
            }
        }
        public bool RightTopCornerButtonChecked
        {
            get => _rightTopCornerButtonChecked;
            set
            {
                if (_rightTopCornerButtonChecked == value) return;
                _rightTopCornerButtonChecked = value;
                if (value)
                    SelectedPosition = Position.RightTop;
                NotifyOfPropertyChange(() => RightTopCornerButtonChecked);
                _settingListener.OnSettingsChanged();
            }
        }
        public bool RightBottomCornerButtonChecked
        {
            get => _rightBottomCornerButtonChecked;
            set
            {
                if (_rightBottomCornerButtonChecked == value) return;
                _rightBottomCornerButtonChecked = value;
                if (value)
                    SelectedPosition = Position.RightBottom;
                NotifyOfPropertyChange(() => RightBottomCornerButtonChecked);
                _settingListener.OnSettingsChanged();
            }
        }
        public bool PutStamp
        {
            get => _putStamp;
            set
            {
                _putStamp = value;
                NotifyOfPropertyChange(() => PutStamp);
                _settingListener.OnSettingsChanged();
            }
        }

        /// <summary>
        /// Writing fields instead of properties keeps defaults from triggering OnSettingsChanged.
        /// Each corner flag comes from comparing Position, so exactly one is true for the four
        /// known corners.
        /// </summary>
        public void SetBaseDefaults(BaseSettingModel defaultModel)
        {
            SelectedPosition = defaultModel.Position;
            _xOffsetStr = defaultModel.OffsetX.ToString();
            _yOffsetStr = defaultModel.OffsetY.ToString();
            _isOnLastPage = defaultModel.IsOnLastPage;
            _pageNumber = defaultModel.PageNumber.ToString();
            _xOffsetStrPrevious = defaultModel.OffsetPreviousX.ToString();
            _yOffsetStrPrevious = defaultModel.OffsetPreviousY.ToString();
            _leftTopCornerButtonChecked = defaultModel.Position == Position.LeftTop;
            _leftBottomCornerButtonChecked = defaultModel.Position == Position.LeftBottom;
            _rightTopCornerButtonChecked = defaultModel.Position == Position.RightTop;
            _rightBottomCornerButtonChecked = defaultModel.Position == Position.RightBottom;
            _putStamp = defaultModel.PutStamp;
        }
        /// <summary>
        /// Only the matching corner flag is set to true and the other three keep their current
        /// values. Example: Position.RightTop on a fresh instance sets _rightTopCornerButtonChecked
        /// and leaves the rest false.
        /// </summary>
        public void FillBaseWithData(BaseSettingModel model)
        {
            _xOffsetStr = model.OffsetX.ToString();
            _yOffsetStr = model.OffsetY.ToString();
            _isOnLastPage = model.IsOnLastPage;
            _pageNumber = model.PageNumber.ToString();
            _xOffsetStrPrevious = model.OffsetPreviousX.ToString();
            _yOffsetStrPrevious = model.OffsetPreviousY.ToString();
            SelectedPosition = model.Position;
            _putStamp = model.PutStamp;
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
                    // Reached after every other field has already been overwritten, so a throw
                    // leaves the instance partly loaded.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
