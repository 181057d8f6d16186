/*
 * Shows the stored statistic thresholds as an editable list and writes changes back to
 * App.Settings. The constructor wraps each entry of App.Settings.Thresholds in a
 * StatThresholdViewModel. Create adds entries to the list only; Save later copies every entry into
 * its CTObject, adds any CTObject the settings do not yet hold, and writes the XML. Remove deletes
 * the selected entry from the list and the settings and saves at once. BoolExist tracks whether
 * the list has any entries.
 */
namespace DbControl.ViewModel
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using System.Windows.Input;
    using DbControl.Model;

	public class AllStatThresholdsViewModel : WorkspaceViewModel
	{
        /// <summary>
        /// True while AllThresholds holds at least one entry; the setter raises the notification on
        /// every set, even when the value is unchanged.
        /// </summary>
        public bool BoolExist { get { return boolExist; } set { boolExist = value; OnPropertyChanged("BoolExist"); } }
        public override string DisplayName { get { return base.DisplayName; } protected set { base.DisplayName = value; OnPropertyChanged("DisplayName"); } }
        #region constructor
        public AllStatThresholdsViewModel()
        {
            DisplayName = LangResource.LangResource.AllStatTab;
            //initialize fields and properties
            AllThresholds = new ObservableCollection<StatThresholdViewModel>();
            // Runs after AllThresholds is created, because LoadObjects adds to it.
            LoadObjects();
        }
        #endregion
		#region private
        /// <summary>
        /// Entries keep the settings order; with no stored thresholds the list stays empty and
        /// BoolExist ends up false.
        /// </summary>
        private void LoadObjects()
        {
            if (App.Settings.Thresholds.Count != 0)
            {
                foreach (var element in App.Settings.Thresholds)
                {
                    AllThresholds.Add(new StatThresholdViewModel(element));
                }
            }
            if(AllThresholds.Count != 0)
                BoolExist = true;
            else
                BoolExist = false;
        }
		#endregion
		#region public
        public ObservableCollection<StatThresholdViewModel> AllThresholds { get; set; }
		#endregion Public Interface
		#region commands
		private RelayCommand saveCommand, removeCommand, createCommand;
        private bool boolExist;
		public ICommand CreateCommand { get { if (createCommand == null) { createCommand = new RelayCommand(param => Create()); } return createCommand; } }
		public ICommand SaveCommand { get { if (saveCommand == null) { saveCommand = new RelayCommand(param => Save()); } return saveCommand; } }
		public ICommand RemoveCommand { get { if (removeCommand == null) { removeCommand = new RelayCommand(param => Remove()); } return removeCommand; } }
        #endregion endRegion

        //Implementation of the abstract UpdateLanguage() method from the WorkspaceViewModel.
        public override void UpdateLanguage()
        {
            DisplayName = LangResource.LangResource.AllStatTab;
        }

        private void Create()
        {
            // The new id is one above the current highest, so gaps are not reused: with ids 0 and
            // 3 the new entry gets 4, and an empty list starts at 0.
            StatThresholdViewModel statThreshold = new StatThresholdViewModel();
            if(AllThresholds.Count != 0)
                statThreshold.Id = AllThresholds.Max(i => i.Id) + 1;
            else
                statThreshold.Id = 0;
            // Until Save runs, the new entry exists only in this list.
            AllThresholds.Add(statThreshold);
            BoolExist = true;
        }

        private void Save()
        {
            try
            {
                foreach (StatThresholdViewModel statThreshold in AllThresholds)
                {
                    statThreshold.Save();
                    // Save on the entry runs first so its CTObject holds the edited values; the
                    // Contains check adds only entries created since the last save, so existing
                    // ones are not added twice.
                    if(!App.Settings.Thresholds.Contains(statThreshold.CTObject))
                        App.Settings.Thresholds.Add(statThreshold.CTObject);
                }
                // The XML is written once, after all entries are merged; an exception at any
                // earlier step skips the write and shows the failure text instead.
                App.Settings.SaveToXML();
                UiMessage.Display(LangResource.LangResource.AllStatChangesSuccess, "", UiMessage.eType.Info);
            }
            catch (Exception ex)
            {
                UiMessage.Display(LangResource.LangResource.AllStatChangesFail + LangResource.LangResource.AppMsgDetails, ex.Message, UiMessage.eType.Error);
            }
        }
        private void Remove()
        {
            if (AllThresholds.Any(s => s.IsSelected == true))
            {
                try
                {
                    // Single throws when more than one entry is selected, which lands in the catch
                    // and shows the failure message with nothing removed.
                    StatThresholdViewModel statThreshold = AllThresholds.Where(s => s.IsSelected == true).Single();
                    AllThresholds.Remove(statThreshold);
                    BoolExist = AllThresholds.Count != 0;
                    // The list and BoolExist change before the settings, so the entry is already
                    // gone from the view if writing the XML then fails.
                    App.Settings.Thresholds.Remove(statThreshold.CTObject);
                    App.Settings.SaveToXML();
                    UiMessage.Display(LangResource.LangResource.AllStatRemoveSuccess, "", UiMessage.eType.Info);
                }
                catch (Exception ex)
                {
                    UiMessage.Display(LangResource.LangResource.AllStatRemoveFail + LangResource.LangResource.AppMsgDetails, ex.Message, UiMessage.eType.Error);
                }
            }
            else
                UiMessage.Display(LangResource.LangResource.AllStatRemoveSelect, "", UiMessage.eType.Info);
        }
	}
}
