/*
 * Holds the bindable state of a progress dialog: a counter with its maximum, a message built from
 * a percentage template, and a cancel flag set by the Cancel command. The constructor loads the
 * template and cancellation texts from resources, then resets the counter and flag through
 * ClearViewModel, which can be called again to reuse the dialog. Callers set ProgressMax, call
 * IncrementProgressCounter once per step and check IsCancelled, while ShowCancellationMessage
 * replaces the percentage text.
 */
using System;
using System.Linq.Expressions;
using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels;

namespace RevitPOVPlugIn.ViewModel
{
    public class ProgressDialogVM : WindowVM
    {
        public ProgressDialogVM()
        {
            Initialize();
            // The command ignores its parameter and only sets IsCancelled; nothing here clears it
            // except ClearViewModel.
            Cancel = new RelayCommand(param => CancelButtonCmdExecute(this));
        }

        public bool IsCancelled { get; set; }
        public RelayCommand Cancel { get; set; }

        public int Progress
        {
            get { return PropertyValue<int>(() => Progress); }
            set { SetPropertyValue(() => Progress, value); }
        }

        public int ProgressMax
        {
            get { return PropertyValue<int>(() => ProgressMax); }
            set { SetPropertyValue(() => ProgressMax, value); }
        }

        #region CancelButton Handling

        public bool CanCancelClickedExecute(object dmy)
        {
            return IsCancelled;
        }

        public void CancelButtonCmdExecute(object obj)
        {
            IsCancelled = true;
        }

        #endregion CancelButton Handling

        public string ProgressMessage
        {
            get { return PropertyValue<string>(() => ProgressMessage); }
            set { SetPropertyValue(() => ProgressMessage, value); }
        }

        public string ProgressMessageTemplate
        {
            get { return PropertyValue<string>(() => ProgressMessageTemplate); }
            set { SetPropertyValue(() => ProgressMessageTemplate, value); }
        }

        public string CancellationMessage
        {
            get { return PropertyValue<string>(() => CancellationMessage); }
            set { SetPropertyValue(() => CancellationMessage, value); }
        }

        #region View Control

        internal void ClearViewModel()
        {
            Progress = 0;
            ProgressMax = 0;
            ProgressMessage = Resources.POVPlugin_093;
            IsCancelled = false;
        }

        internal void IncrementProgressCounter()
        {
            Progress++;
            var progress = Convert.ToSingle(Progress);
            var max = Convert.ToSingle(ProgressMax);
            // Float division gives the percentage, and Convert.ToInt32 rounds half to even, so 1
            // of 8 gives 12.5 and shows 12.
            var result = (progress / max) * 100.0f;
            // A NaN result, as 0 divided by 0 produces, is shown as 0.
            var pVal = float.IsNaN(result) ? 0 : Convert.ToInt32(result);
            ProgressMessage = string.Format(ProgressMessageTemplate, pVal);
        }

        internal void ShowCancellationMessage()
        {
            ProgressMessage = CancellationMessage;
        }

        #endregion

        #region Initialization

        private void Initialize()
        {
            ProgressMessageTemplate = Resources.POVPlugin_091;
            CancellationMessage = Resources.POVPlugin_090;

            ClearViewModel();
        }

        #endregion
    }
}
