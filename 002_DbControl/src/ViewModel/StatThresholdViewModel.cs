/*
 * Edits one colour threshold for the statistics view by wrapping a ColorThreshold, either a new
 * one or one passed in. It exposes the object's fields as bindable properties that write straight
 * through to it. SaveCommand runs Save, which turns ThresholdLevel and Interval into the Threshold
 * time span on the wrapped object.
 */
using DbControl.LangResource;
using DbControl.Model;
using DbControl.Properties;
using System;
using System.ComponentModel;
using System.Xml.XPath;
using System.Windows.Input;
using System.Windows.Media;

namespace DbControl.ViewModel
{
    public class StatThresholdViewModel : WorkspaceViewModel  
    {
        #region Fields

        /// <summary>
        /// Every property except IsSelected reads and writes this object, so both constructors set
        /// it before anything else can use it.
        /// </summary>
        private ColorThreshold ctObject;
        private RelayCommand _saveCommand;
        private bool _isSelected;
        #endregion
        public ColorThreshold CTObject
        {
            get { return ctObject; }
            set {
                ctObject = value;
                OnPropertyChanged("CTObject");
                 }
        }

        #region Constructors


        public StatThresholdViewModel() 
        {
            // The tab name is a fixed string rather than a localized resource.
            DisplayName = "Statistics";
            CTObject = new ColorThreshold();
        }

        public StatThresholdViewModel(ColorThreshold cThresh) 
        {
            DisplayName = "Statistics";
            CTObject = cThresh;
        }
        # endregion

        #region ModelView_Properties
        public int Id
        {
            get { return CTObject.Id; }
            set {
                // Equal values return early without raising PropertyChanged, and each wrapped
                // property below follows the same rule.
                if (value == CTObject.Id)
                    return;
                CTObject.Id = value;
                OnPropertyChanged("Id");
            }
        }

        public TimeSpan Threshold
        {
            get { return CTObject.Threshold; }
            set
            {
                if (value == CTObject.Threshold)
                    return;
                CTObject.Threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        public Color ThresholdColor
        {
            get { 
                return CTObject.ThresholdColor;
             }
            set
            {
                if (value == CTObject.ThresholdColor)
                    return;
                CTObject.ThresholdColor = value;
                OnPropertyChanged("ThresholdColor");
            }
        }

        public int ThresholdLevel
        {
            get { return CTObject.ThresholdLevel; }
            set
            {
                if (value == CTObject.ThresholdLevel)
                    return;
                CTObject.ThresholdLevel = value;
                OnPropertyChanged("ThresholdLevel");
            }
        }

        public TimeInterval Interval
        {
            get { return CTObject.Interval; }
            set
            {
                if (value == CTObject.Interval)
                    return;
                CTObject.Interval = value;
                OnPropertyChanged("Interval");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        # endregion
        #region Commands

        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    // Created once with only an execute action, so no validity condition is
                    // supplied.
                    _saveCommand = new RelayCommand(param => this.Save());
                }
                return _saveCommand;
            }
        }
        /// <summary>
        /// Save only updates the wrapped ColorThreshold and stores nothing elsewhere.
        /// </summary>
        public void Save()
        {
            // TimeSpan's four-argument constructor takes days, hours, minutes and seconds, so the
            // level lands in the slot for the interval. Level 3 with Hours gives 03:00:00, and
            // with Days it gives 3.00:00:00. Any other Interval leaves Threshold unchanged.
            if (Interval == TimeInterval.Days)
                Threshold = new TimeSpan(ThresholdLevel, 0, 0, 0);

            if (Interval == TimeInterval.Hours)
                Threshold = new TimeSpan(0, ThresholdLevel, 0,0);

            if (Interval == TimeInterval.Minutes)
                Threshold = new TimeSpan(0, 0, ThresholdLevel, 0);
        }
        # endregion

    }
}
