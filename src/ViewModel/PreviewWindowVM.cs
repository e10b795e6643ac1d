/*
 * Backs a preview window showing the parameters, type preview image, category and type name of a
 * colliding element and, when one is given, of its host element, along with a status list and a
 * comment. The constructor fills all of this from the two PFVCollidingObject arguments and the
 * statuses read from settings, then wires the four commands. Button actions are not carried out
 * here: OK and create-opening each send a GenericMessage with an OperationMessage tuple through
 * Messenger.Default, and view or offset changes raise ViewChanged or OffsetChanged for
 * subscribers. Views must be assigned before a non-null view is selected, because selection
 * searches it.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.WPFAPI.Message;
using Welvidor.WPFAPI.Utils;
using Welvidor.WPFAPI.ViewModels;
using RevitPOVPlugIn.Core;
using RevitPOVPlugIn.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace RevitPOVPlugIn.ViewModel
{
	internal class PreviewWindowVM : WindowVM
	{
		public PreviewWindowVM(PFVCollidingObject colldingObj, PFVCollidingObject hostObj, bool enableCreateOpening, string status, string comment)
		{
			this.OpeningInstParamItems = CreateParamItems(colldingObj.element.Parameters);
			this.OpeningTypeParamItems = CreateParamItems(colldingObj.elementType.Parameters);
			this.OpeningTypePreview = colldingObj.typePreviewImage;
			this.OpeningCategoryName = colldingObj.categoryName;
			this.OpeningTypeName = colldingObj.typeName;
			this.Statuses = ReadStatuses();

			this._enableCreateOpening = enableCreateOpening;

			// The incoming status is matched against each entry's Description; if no entry
			// matches, SelectedStatus is left unset.
			foreach(SimpleItemVM entry in Statuses)
			{
				if(status == entry.Description)
				{
					SelectedStatus = entry;
					break;
				}
			}

			this.Comment = comment;

			this.OffsetNegativeCmd = new RelayCommand((param) => ChangeOffset(true));
			this.OffsetPositiveCmd = new RelayCommand((param) => ChangeOffset(false));
			this.OkCmd = new RelayCommand((param) => OkPressed());
			// CanExecute reads _enableCreateOpening, which CreateOpening clears, so after one run
			// the command reports it cannot execute.
			this.CreateOpeningCmd = new RelayCommand((param) => CreateOpening(), (p) => _enableCreateOpening);

			// The host is optional; with a null hostObj every host property keeps its default
			// value.
			if (hostObj != null)
			{
				this.HostInstParamItems = CreateParamItems(hostObj.element.Parameters);
				this.HostTypeParamItems = CreateParamItems(hostObj.elementType.Parameters);
				this.HostTypePreview = hostObj.typePreviewImage;
				this.HostCategoryName = hostObj.categoryName;
				this.HostTypeName = hostObj.typeName;
			}
		}

		public RelayCommand OffsetNegativeCmd { get; private set; }
		public RelayCommand OffsetPositiveCmd { get; private set; }
		public RelayCommand OkCmd { get; private set; }
		public RelayCommand CreateOpeningCmd { get; private set; }

		public List<ParameterAndValueItemVM> OpeningInstParamItems { get; set; }
		public List<ParameterAndValueItemVM> OpeningTypeParamItems { get; set; }
		public List<ParameterAndValueItemVM> HostInstParamItems { get; set; }
		public List<ParameterAndValueItemVM> HostTypeParamItems { get; set; }

		public BitmapSource OpeningTypePreview
		{
			get { return PropertyValue(() => OpeningTypePreview); }
			set { SetPropertyValue(() => OpeningTypePreview, value); }
		}

		public BitmapSource HostTypePreview
		{
			get { return PropertyValue(() => HostTypePreview); }
			set { SetPropertyValue(() => HostTypePreview, value); }
		}

		public string OpeningCategoryName
		{
			get { return PropertyValue(() => OpeningCategoryName); }
			set { SetPropertyValue(() => OpeningCategoryName, value); }
		}

		public string HostCategoryName
		{
			get { return PropertyValue(() => HostCategoryName); }
			set { SetPropertyValue(() => HostCategoryName, value); }
		}

		public Autodesk.Revit.UI.PreviewControl contentCtrlPreview
		{
			get { return PropertyValue(() => contentCtrlPreview); }
			set { SetPropertyValue(() => contentCtrlPreview, value); }
		}

		public string OpeningTypeName
		{
			get { return PropertyValue(() => OpeningTypeName); }
			set { SetPropertyValue(() => OpeningTypeName, value); }
		}

		public string HostTypeName
		{
			get { return PropertyValue(() => HostTypeName); }
			set { SetPropertyValue(() => HostTypeName, value); }
		}

		[Welvidor.WPFAPI.ViewModels.Utils.RestorableProperty]
		public SimpleItemVM SelectedView
		{
			get { return PropertyValue(() => SelectedView); }
			set
			{
				// An item whose Id is not in Views is ignored without any change; IsValidViewId
				// throws for an Id of zero or less.
				if ((value != null) && !IsValidViewId(value.Id))
				{
					return;
				}
				// Reselecting an item equal to the current one returns early, so ViewChanged is
				// not raised again.
				if ((value != null) && value.Equals(SelectedView)) return;

				SetPropertyValue(() => SelectedView, value);
				// SelectedViewId is computed from SelectedView and has no storage of its own, so
				// its change is announced here.
				NotifyPropertyChanged("SelectedViewId");
				HandleViewChanged();
			}
		}

		public ListCollectionView Views
		{
			get { return PropertyValue(() => Views); }
			set
			{
				SetPropertyValue(() => Views, value);

				// Assigning Views selects its first item through SelectedView's checks; for an
				// empty collection CurrentItem is null and the selection is cleared.
				value.MoveCurrentToFirst();
				SelectedView = (SimpleItemVM)value.CurrentItem;
			}
		}

		public event System.EventHandler ViewChanged;

		public delegate void OffsetHandler(bool direction);
		public event OffsetHandler OffsetChanged;

		public ListCollectionView Statuses
		{
			get { return PropertyValue(() => Statuses); }
			set
			{
				SetPropertyValue(() => Statuses, value);
			}
		}

		public string Comment
		{ get; set; }


		public long SelectedViewId
		{
			get
			{

				// -1 means no view is selected.
				if (SelectedView != null)
					return SelectedView.Id;
				else
					return -1;
			}
			set
			{
				if (Views == null)
				{
					throw new System.InvalidOperationException("Views not set, selected view cannot be assigned.");
				}
				// Setting the id already selected is a no-op; for example, assigning -1 while
				// nothing is selected returns here rather than throwing below.
				if (value == SelectedViewId)
				{
					return;
				}

				foreach (SimpleItemVM vi in Views)
				{
					if (vi.Id == value)
					{
						SelectedView = vi;
						return;
					}

				}

				throw new System.InvalidOperationException(String.Format("List doesn't contain the given view ({0})", value));

			}
		}

		public SimpleItemVM SelectedStatus
		{
			get { return PropertyValue(() => SelectedStatus); }
			set
			{
				SetPropertyValue(() => SelectedStatus, value);
			}
		}

		public bool IsValidViewId(long id)
		{
			// A non-positive id throws instead of returning false.
			if (id <= 0)
			{
				throw new System.ArgumentException("Id must be over zero");
			}
			foreach (SimpleItemVM vi in Views)
			{
				if (vi.Id == id)
				{
					return true;
				}
			}
			return false;
		}

		public bool CreateOpening()
		{
			// The create-opening message carries no data, so both strings are empty.
			Messenger.Default.Send(new GenericMessage<Tuple<OperationMessage, string, string>>(this, new Tuple<OperationMessage, string, string>(OperationMessage.CreateOpening, string.Empty, string.Empty)));
			_enableCreateOpening = false;
			return true;
		}

		private void OkPressed()
		{
			// A blank or whitespace status, including the " " placeholder entry, is sent as an
			// empty string.
			var status = SelectedStatus?.Description;
			if (string.IsNullOrWhiteSpace(status))
			{
				status = string.Empty;
			}

			Messenger.Default.Send(new GenericMessage<Tuple<OperationMessage, string, string>>(this, new Tuple<OperationMessage, string, string>(OperationMessage.SaveStatusAndComment, status, this.Comment)));
		}

		/// <summary>
		/// Builds the list of shown parameters: non-Parameter entries, parameters with a hidden
		/// internal definition and parameters of the "Image" type are skipped, and the rest are
		/// sorted by ParameterAndValueItemVM's own ordering.
		/// </summary>
		List<ParameterAndValueItemVM> CreateParamItems(ParameterSet paramSet)
		{
			List<ParameterAndValueItemVM> paramItems = new List<ParameterAndValueItemVM>();
			foreach (object o in paramSet)
			{
				Parameter param = o as Parameter;
				if (param != null)
				{
					var internalDef = param.Definition as InternalDefinition;
					if (internalDef != null)
					{
						if (!internalDef.Visible)
						{
							continue;
						}
					}

					if (ForgeCalls.Definition_ParameterType(param.Definition) == FParameterType.GetId("Image"))
					{
						continue;
					}

					paramItems.Add(new ParameterAndValueItemVM(param));
				}
			}

			paramItems.Sort();

			return paramItems;
		}

		void HandleViewChanged()
		{
			if (ViewChanged != null)
			{
				ViewChanged.Invoke(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gates CreateOpeningCmd; set from the constructor argument and cleared by CreateOpening.
		/// </summary>
		bool _enableCreateOpening;


		void ChangeOffset(bool direction)
		{
			OffsetChanged?.Invoke(direction);
		}

		/// <summary>
		/// Create the combobox from the existing list from Settings
		/// </summary>
		ListCollectionView ReadStatuses()
		{
			// The single-space first entry lets the user pick no status; OkPressed sends it as an
			// empty string.
			var allEntires = new List<SimpleItemVM> { new SimpleItemVM(" ") };

			allEntires.AddRange(POVPlugInSettings.Default.readStatus().Select(status => new SimpleItemVM(status)).ToArray());

			// Settings statuses from readStatus come first and PFV statuses are appended after
			// them, with duplicates kept.
			allEntires.AddRange(POVPlugInSettings.Default.getPFVStatus().Select(st => new SimpleItemVM(st)).ToArray());

			return new ListCollectionView(allEntires);

		}
	}
}
