/*
 * Drives a read-only text field with a browse button. The button command loops: it toggles
 * OpenDialog true then false so the bound view opens a dialog, and then it reads BrowseCancelled
 * and BrowseResult, so the view must finish the dialog and set them before the toggle returns. The
 * loop stops on cancel, or once BrowseResultValidation accepts the result; the result is then
 * copied into TextField and BrowseAccepted is raised.
 */
using System;
using System.Windows.Input;
using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels;

namespace RevitPOVPlugIn.ViewModels
{
	public class CRevBrowseEditAndButtonVM : VMBase, IRevEditAndButtonVM, ICloneable
	{
		private Func<string, bool> _browseResultValidation;

		public CRevBrowseEditAndButtonVM(string buttonText)
		{
			this.OpenDialog = false;
			this.BrowseCancelled = false;
			this.TextFieldReadOnly = true; // No editing for now
			this.ButtonText = buttonText;

			ButtonCommand = new RelayCommand((p) => ExecuteButtonCommand(), (p) => CanExecuteButtonCommand());
		}

		public event EventHandler BrowseAccepted;

		public event EventHandler TextFieldModified;

		public Func<string, bool> BrowseResultValidation
		{
			get
			{
				// With no validator set, every result is accepted.
				return _browseResultValidation ?? 
					((string res) => { return true; });
			}
			set
			{
				_browseResultValidation = value;
			}
		}

		public bool BrowseCancelled
		{
			get { return PropertyValue(() => BrowseCancelled); }
			set { SetPropertyValue(() => BrowseCancelled, value); }
		}

		public string BrowseResult
		{
			get { return PropertyValue(() => BrowseResult); }
			set { SetPropertyValue(() => BrowseResult, value); }
		}

		public string ButtonText
		{
			get { return PropertyValue(() => ButtonText); }
			set { SetPropertyValue(() => ButtonText, value); }
		}

		public bool ButtonVisibility
		{
			get { return PropertyValue(() => ButtonVisibility); }
			set { SetPropertyValue(() => ButtonVisibility, value); }
		}

		public string FileFilter
		{
			get { return PropertyValue(() => FileFilter); }
			set { SetPropertyValue(() => FileFilter, value); }
		}

		public string Title
		{
			get { return PropertyValue(() => Title); }
			set { SetPropertyValue(() => Title, value); }
		}

		public string TextField
		{
			get { return PropertyValue(() => TextField); }
			set 
			{ 
				// The old value is read before the set, so TextFieldModified fires only on a real
				// change.
				var oldValue = PropertyValue(() => TextField);
				var valueChanged = (oldValue != value);
				SetPropertyValue(() => TextField, value);
				if (valueChanged && TextFieldModified != null)
				{
					TextFieldModified(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Must be kept in this state
		/// </summary>
		public bool TextFieldReadOnly
		{
			get { return PropertyValue(() => TextFieldReadOnly); }
			set { SetPropertyValue(() => TextFieldReadOnly, value); }
		}

		/// <summary>
		/// OpenDialog is used to send window open command to the view through the framework
		/// </summary>
		public bool OpenDialog
		{
			get { return PropertyValue(() => OpenDialog); }
			set { SetPropertyValue(() => OpenDialog, value); }
		}

		/// <summary>
		/// Used to pass the button's command to the view through the framework (ButtonCommand is not directly mapped to the view)
		/// </summary>
		public ICommand ButtonCommand { get; set; }

		public virtual object Clone()
		{
			// Only the button text, the text and the read-only flag are copied; the validator,
			// event handlers, FileFilter and Title are not.
			var clone = new CRevBrowseEditAndButtonVM((string)this.ButtonText.Clone());
			if (!string.IsNullOrEmpty(this.TextField))
			{
				clone.TextField = (string)this.TextField.Clone();
			}
			clone.TextFieldReadOnly = this.TextFieldReadOnly;

			return clone;
		}

		/// <summary>
		/// Runs the same browse loop as the button without consulting CanExecute.
		/// </summary>
		public void ForceOpenBrowseEditWindow()
		{
			ExecuteButtonCommand();
		}

		protected virtual void ExecuteButtonCommand()
		{
			// A result the validator rejects reopens the dialog on the next pass.
			bool repeat = true;
			while (repeat)
			{
				this.OpenDialog = true;
				this.OpenDialog = false;
				if (this.BrowseCancelled)
				{
					break;
				}
				if (BrowseResultValidation(this.BrowseResult))
				{
					this.TextField = this.BrowseResult;
					if (BrowseAccepted != null)
					{
						BrowseAccepted(this, new EventArgs());
					}
					repeat = false;
				}
			}
		}

		protected virtual bool CanExecuteButtonCommand()
		{
			return true;
		}


	}
}
