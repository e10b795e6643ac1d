using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RevitPOVPlugIn.Utils;

namespace RevitPOVPlugIn.BWO
{
	/// <summary>
	/// Pick filter for the current model: allows its provisions (generic model or mechanical
	/// equipment instances of a provision family) and its voids; selectElements keeps the
	/// provisions and pairs the voids.
	/// </summary>
	public class BWOFilterDocument : ISelectionFilter
	{
		private readonly UIDocument m_uiDocument;

		public BWOFilterDocument(UIDocument uiDocument)
		{
			m_uiDocument = uiDocument;
		}

		public bool AllowElement(Element elem)
		{
			if (elem == null)
				return false;

			Document doc = (m_uiDocument != null) ? m_uiDocument.Document : null;
			if (doc != null && elem.Document != null && elem.Document.Title != doc.Title)
				return false;

			return isProvisionOrVoid(elem);
		}

		public bool AllowReference(Reference reference, XYZ position)
		{
			return false;
		}

		/// <summary>
		/// Provisions are what the add-in lists as provisions: instances of the provision
		/// categories whose type carries the provision part type (ElementFilterUtils.IsValidBWO).
		/// Voids are generic model instances that store the id of their provision.
		/// </summary>
		internal static bool isProvisionOrVoid(Element elem)
		{
			FamilyInstance instance = elem as FamilyInstance;
			if (instance == null || instance.Category == null)
				return false;

			if (isCategory(instance, BuiltInCategory.OST_GenericModel) || isCategory(instance, BuiltInCategory.OST_MechanicalEquipment))
			{
				if (ElementFilterUtils.IsValidBWO(instance))
					return true;
			}

			if (isCategory(instance, BuiltInCategory.OST_GenericModel))
				return ElementFilterUtils.IsValidVoid(instance);

			return false;
		}

		private static bool isCategory(Element elem, BuiltInCategory category)
		{
			return elem.Category.Id == new ElementId(category);
		}
	}

	/// <summary>
	/// Pick filter for linked models: allows the link instances whose model is loaded, and through
	/// AllowReference the provisions and voids inside them.
	/// </summary>
	public class BWOFilterLinkedDocument : ISelectionFilter
	{
		private readonly UIDocument m_uiDocument;

		public BWOFilterLinkedDocument(UIDocument uiDocument)
		{
			m_uiDocument = uiDocument;
		}

		public bool AllowElement(Element elem)
		{
			RevitLinkInstance linkInstance = elem as RevitLinkInstance;
			if (linkInstance == null)
				return false;

			return linkInstance.GetLinkDocument() != null;
		}

		public bool AllowReference(Reference reference, XYZ position)
		{
			if (reference == null || m_uiDocument == null)
				return false;

			Document doc = m_uiDocument.Document;
			if (doc == null)
				return false;

			if (!(doc.GetElement(reference.ElementId) is RevitLinkInstance))
				return false;

			Element elem = CommonUtil.getReferenceElement(doc, reference);
			if (elem == null || elem.Document == null || elem.Document.Title == doc.Title)
				return false;

			return BWOFilterDocument.isProvisionOrVoid(elem);
		}
	}
}
