/*
 * Collects Revit elements for the plug-in from the host model and its loaded links. It finds
 * provisions, which are family instances whose type has an integer magiPartTypeId parameter
 * matching CPovProperties.magiPartTypeId. It also finds voids, which are generic-model instances
 * with a non-empty POV UID in extensible storage. FetchElemens picks a range (project, view,
 * levels, models, or a picked or prior selection), gathers provisions, and fills a void dictionary
 * keyed by POV UID or UniqueId. AddPairedOpeningOrProvision then pairs the two, re-keying each
 * matched opening under its provision's UniqueId. When no stored id links a pair, it falls back on
 * POV bounding-box searches and solid-intersection volumes. Link documents come from
 * RevitLinkInstance elements, one per document title.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Welvidor;
using Welvidor.BelviLix.Trace;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Element;
using Welvidor.WPFAPI.ViewModels;
using RevitPOVPlugIn.BWO;
using RevitPOVPlugIn.Core;
using RevitPOVPlugIn.RevitModel.Holder;
using RevitPOVPlugIn.ViewModels;

namespace RevitPOVPlugIn.Utils
{
	/// <summary>
	/// Holds no fields; every member is static, so results depend only on the arguments, the Revit
	/// documents and shared state such as POVData.LinkedTransform.
	/// </summary>
	class ElementFilterUtils
	{
		#region Fetch

		/// <summary>
		/// Skips levels whose objects are no longer valid. Each item carries the level name, its
		/// UniqueId and its numeric id taken through ElemId.GetValue.
		/// </summary>
		internal static List<SimpleItemVM> FetchLevels(Document document)
		{
			using (var m = new MTraceFunc(MBase.GetCurrentMethod()))
			{
				List<Element> elements = ElementIter.ElementInstances(document, BuiltInCategory.OST_Levels);
				return elements.OfType<Level>().Where(l => l.IsValidObject).Select(l => new SimpleItemVM(l.Name, l.UniqueId, ElemId.GetValue(l.Id))).ToList();
			}
		}

		/// <summary>
		/// The host always comes first, labelled with a resource string and carrying its title as
		/// the second value. Each valid link document follows with its title in both text slots.
		/// Hash codes serve as the numeric ids.
		/// </summary>
		internal static List<SimpleItemVM> FetchDocuments(Document document)
		{
			using (var m = new MTraceFunc(MBase.GetCurrentMethod()))
			{
				List<SimpleItemVM> documents = new List<SimpleItemVM>
				{
					new SimpleItemVM(Resources.POVPlugin_129, document.Title, document.GetHashCode())
				};

				documents.AddRange(getLinkDocuments(document).OfType<Document>().Where(l => l.IsValidObject).Select(l => new SimpleItemVM(l.Title, l.Title, l.GetHashCode())).ToList());

				return documents;
			}
		}

		/// <summary>
		/// The host is always element 0; links follow in getLinkDocuments order, with at most one
		/// document per title.
		/// </summary>
		internal static List<Document> GetHostAndLinkedDocuments(Document document)
		{
			using (var m = new MTraceFunc(MBase.GetCurrentMethod()))
			{
				List<Document> documents = new List<Document>
				{
					document
				};

				documents.AddRange(getLinkDocuments(document).OfType<Document>());

				return documents;
			}
		}
		#endregion Fetch 

		#region Selection

		/// <summary>
		/// Uses only the elements already selected in the UI. It shows no picker, does not look
		/// into links, and applies no filter or prompt.
		/// </summary>
		public static List<Element> selectElements(UIDocument uiDocument, Dictionary<string, FamilyInstance> elemListVoid)
		{
			return selectElements(uiDocument, false, null, null, elemListVoid, true);
		}
		//
		public static List<Element> selectElements(UIDocument uiDocument,
													bool selectLinkedElements,
													ISelectionFilter filter,
													string tipText,
													Dictionary<string, FamilyInstance> elemListVoid)
		{
			// Always opens the interactive picker, because preSelectionOnly is passed as false.
			return selectElements(uiDocument, selectLinkedElements,
					filter, tipText, elemListVoid, false);
		}
		//
		public static List<Element> selectElements(UIDocument uiDocument,
													bool selectLinkedElements,
													ISelectionFilter filter,
													string tipText,
													Dictionary<string, FamilyInstance> elemListVoid, bool preSelectionOnly)
		{
			UIDocument uiDoc = uiDocument;
			IList<Reference> pickedRef = new List<Reference>();
			IList<Reference> preselectedRef = new List<Reference>();
			List<Element> filteredSelection = new List<Element>();
			HashSet<Tuple<Document, ElementId>> seen = new HashSet<Tuple<Document, ElementId>>();

			

			// The current UI selection is turned into references. They either seed the picker as
			// already-picked items or, in pre-selection mode, become the whole input.
			preselectedRef = uiDocument.Selection.SelectionElements(uiDoc.Document).ConvertAll(e => new Reference(e));

			if (preSelectionOnly)
			{
				pickedRef = new List<Reference>(preselectedRef);
			}
			else
			{
				try
				{
					// Linked mode lets the user pick elements inside linked models; otherwise only
					// host elements can be picked. The filter decides what is pickable, and the
					// preselected references start out picked.
					pickedRef = uiDoc.Selection.PickObjects(selectLinkedElements ? Autodesk.Revit.UI.Selection.ObjectType.LinkedElement : Autodesk.Revit.UI.Selection.ObjectType.Element,
																										filter, tipText, preselectedRef);
				}
				catch (Autodesk.Revit.Exceptions.OperationCanceledException)
				{
					// Pressing Esc cancels the pick and returns an empty list. SetSelection below
					// is never reached, so the UI selection stays as it was.
					return new List<Element>();

				}
			}

			foreach (Reference reference in pickedRef)
			{

				// Resolves the reference through CommonUtil.getReferenceElement against the host
				// document. References that yield no element or no valid id are skipped.
				Element elem = CommonUtil.getReferenceElement(uiDoc.Document, reference);

				if (elem == null || elem.Document == null || elem.Id == null || elem.Id == ElementId.InvalidElementId)
					continue;

				// An ElementId alone can repeat between the host and a link, so duplicates are
				// detected on the pair of owning document and id.
				var key = new Tuple<Document, ElementId>(elem.Document, elem.Id);
				if (seen.Contains(key)) continue;


				// Provisions are tested first and returned. Voids are not returned; they go into
				// elemListVoid through addVoidElement. Any other element is dropped but still
				// marked as seen.
				if (ElementFilterUtils.IsValidBWO(elem))
				{
					filteredSelection.Add(elem);
				}
				else if (IsValidVoid(elem))
				{
					addVoidElement(elem as FamilyInstance, elemListVoid);
				}

				seen.Add(key);
			}

			// Replaces the UI selection with the provisions alone, so picked voids and rejected
			// elements end up deselected.
			uiDoc.Selection.SetSelection(filteredSelection);

			return filteredSelection;
		}



		/// <summary>
		/// Builds the POV box from a table row. Length (mm) becomes the depth dZ. A rectangular row
		/// supplies Width and Height; a round row uses the diameter for both sides. For example,
		/// Radius 100 gives dX = dY = 2 * mmTofeet(100). Any IsRectangular value other than 0 or 1
		/// leaves dX and dY at 0 and passes them on like that.
		/// </summary>
		public static bool getPovBox(DataRow dRow, out Outline boundBox, Document activeDoc)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				XYZ direction = null;
				XYZ faceDirection = null;

				direction = CommonUtil.calculatePOVDirection(dRow, activeDoc);
				faceDirection = CommonUtil.calculatePOVFaceDirection(dRow, activeDoc);
				// Direction, face direction and location are read separately from the row and
				// handed to CommonUtil.getPovBox together with the sizes.
				XYZ newInsPt = CommonUtil.getLocation(dRow);            // location does not depend rotation.

				double dX = 0;
				double dY = 0;
				double dZ = UnitUtils.mmTofeet(Convert.ToDouble(dRow[(int)PovTableColumns.Length]));

				if (Convert.ToInt32(dRow[(int)PovTableColumns.IsRectangular]) == 1) // is rectangular
				{
					dX = UnitUtils.mmTofeet(Convert.ToDouble(dRow[(int)PovTableColumns.Width]));  // width
					dY = UnitUtils.mmTofeet(Convert.ToDouble(dRow[(int)PovTableColumns.Height])); // height
				}
				else if (Convert.ToInt32(dRow[(int)PovTableColumns.IsRectangular]) == 0) // cylindroid
				{
					dX = 2 * UnitUtils.mmTofeet(Convert.ToDouble(dRow[(int)PovTableColumns.Radius]));
					dY = 2 * UnitUtils.mmTofeet(Convert.ToDouble(dRow[(int)PovTableColumns.Radius]));

				}
				// Whether a box could be built, and its corners, both come from
				// CommonUtil.getPovBox; callers return empty results when this is false.
				return CommonUtil.getPovBox(newInsPt, dZ, dX, dY, direction, faceDirection, out boundBox);
			}
		}
		//
		public static bool getPovBox(POVElement povElement, out Outline boundBox)
		{
			// Same box as the DataRow overload, but built from values already stored on the
			// POVElement.
			return CommonUtil.getPovBox(povElement.location_ft, povElement.length_ft, povElement.width_ft, povElement.height_ft, povElement.direction, povElement.faceDirection, out boundBox);
		}
		//
		static List<BuiltInCategory> getAllHostBuiltInCategories()
		{
			// These nine categories are the host candidates for getIntersectedElements;
			// getHostString has a label for exactly the same nine, so keep both in step.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				List<BuiltInCategory> categories = new List<BuiltInCategory>();
				categories.Add(BuiltInCategory.OST_StructuralFraming);
				categories.Add(BuiltInCategory.OST_StructuralColumns);
				categories.Add(BuiltInCategory.OST_StructuralFoundation);
				categories.Add(BuiltInCategory.OST_StructuralTruss);
				categories.Add(BuiltInCategory.OST_StructuralFramingSystem);
				categories.Add(BuiltInCategory.OST_Walls);
				categories.Add(BuiltInCategory.OST_Floors);
				categories.Add(BuiltInCategory.OST_Ceilings);
				categories.Add(BuiltInCategory.OST_Roofs);

				return categories;
			}
		}
		//
		public static List<Element> getIntersectedElements(Document _document, POVElement povElement, Transform transform, bool catchHost)
		{
			// With catchHost true, it searches host categories and returns at most one host. With
			// catchHost false, it searches generic models and returns every POV-tagged void whose
			// bounding box meets the POV box.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Outline boundBox = null;
				// Without a POV box, nothing can be searched, so the result is empty rather than
				// every element.
				if (!getPovBox(povElement, out boundBox))
					return new List<Element>();

				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);

				

				if (catchHost)
				{
					filteredElementCollector = filteredElementCollector.WherePasses(new ElementMulticategoryFilter(getAllHostBuiltInCategories()));
				}
				else
				{
					filteredElementCollector = filteredElementCollector.OfCategory(BuiltInCategory.OST_GenericModel);
				}

				// BoundingBoxIntersectsFilter compares axis-aligned boxes only, so this is a
				// coarse pass; candidates may not touch the real geometry.
				BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(boundBox);
				filteredElementCollector = filteredElementCollector.WherePasses(bbFilter);
				IList<Element> elementList = filteredElementCollector.ToElements();

				if (elementList != null)
				{
					// For voids, the box hit is the final test; only FamilyInstances carrying a
					// non-empty POV UID are kept.
					if (!catchHost)
					{
						return getVoidInstances(elementList.ToList()).ToList<Element>();
					}
					else if (elementList.Count == 1)
					{
						return elementList.ToList();
					}

					// With several host candidates, the one with the largest solid intersection
					// volume wins. If none truly intersects, the result is empty.
					return getElementFromList(elementList.ToList(), povElement, transform);
				}
				else
				{
					return new List<Element>();
				}
			}
		}
		//
		public static List<Element> getElements(Document _document, string _symbolName)
		{
			// Only the first generic-model type with exactly this name is used, even if several
			// share the name. The result holds every instance of that type with a valid type id.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilySymbol));
				filteredElementCollector = filteredElementCollector.OfCategory(BuiltInCategory.OST_GenericModel);
				IEnumerable<Element> elements = filteredElementCollector.Where(element => element.Name == _symbolName);
				List<Element> elemList = elements.ToList();

				if (elemList.Count != 0)
				{
					ElementId symbolId = elemList[0].Id;
					FamilyInstanceFilter symbolFilter = new FamilyInstanceFilter(_document, symbolId);

					filteredElementCollector = new FilteredElementCollector(_document);
					filteredElementCollector.WherePasses(symbolFilter);
					IList<Element> instances = filteredElementCollector.ToElements();

					List<Element> result = new List<Element>();
					foreach (Element el in instances)
					{
						if (el.GetTypeId() != ElementId.InvalidElementId)
							result.Add(el);
					}

					return result;
				}
				else
				{
					return new List<Element>();
				}

			}
		}
		//
		public static void getAllInstanceParamters(Document _document, int _partTypeID, Dictionary<string, Autodesk.Revit.DB.Parameter> instanceParameterList)
		{
			// Merges instance parameters into instanceParameterList, keyed by definition name.
			// Types in the generic-model and mechanical-equipment categories qualify when their
			// integer magiPartTypeId equals _partTypeID. A null document or dictionary makes the
			// call a no-op.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				if (instanceParameterList == null)
				{
					return;
				}

				if (_document == null)
				{
					return;
				}

				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilySymbol));
				List<BuiltInCategory> categories = new List<BuiltInCategory>();
				categories.Add(BuiltInCategory.OST_GenericModel);
				categories.Add(BuiltInCategory.OST_MechanicalEquipment);
				filteredElementCollector = filteredElementCollector.WherePasses(new ElementMulticategoryFilter(categories));
				Element validPartTypeElement = null;
				List<Element> partsWithParameter = new List<Element>();

				IList<Element> elements = filteredElementCollector.ToElements();
				foreach (Element element in elements)
				{
					// The parameter name is matched exactly; a parameter that is missing or not
					// integer-typed never qualifies.
					Autodesk.Revit.DB.Parameter partTypeParameter = element.LookupParameter("magiPartTypeId");
					if (partTypeParameter != null && partTypeParameter.StorageType == StorageType.Integer && partTypeParameter.AsInteger() == _partTypeID)
					{
						validPartTypeElement = element;
						partsWithParameter.Add(element);
					}
				}

				if (partsWithParameter.Count > 0)
				{
					List<Element> instancesWithMagicaStandardParameters = new List<Element>();
					foreach (Element symbol in partsWithParameter)  // might be several of these
					{
						ElementId symbolId = symbol.Id;
						FamilyInstanceFilter symbolFilter = new FamilyInstanceFilter(_document, symbolId);

						filteredElementCollector = new FilteredElementCollector(_document);
						filteredElementCollector.WherePasses(symbolFilter);
						IList<Element> intancesOf = filteredElementCollector.ToElements();
						foreach (Element el in intancesOf)
						{
							if (el.GetTypeId() != ElementId.InvalidElementId)
							{
								// This instance has parameters, add them to list of parameters if they do not already exist.
								foreach (Autodesk.Revit.DB.Parameter parameter in el.Parameters)
								{
									// The first parameter seen under a name wins. When this runs
									// over several documents with one dictionary, earlier
									// documents and types take precedence.
									if (!instanceParameterList.ContainsKey(parameter.Definition.Name))
										instanceParameterList.Add(parameter.Definition.Name, parameter);
								}
								// Only the first instance with a valid type id is sampled per
								// type; the other instances of that type are not read.
								break;  // A valid instance was detected, break out.
							}
						}

					}
				}

				return;
			}
		}
		//
		public static void getAllInstanceParamtersLinkDocuments(Document document, int partTypeID, Dictionary<string, Autodesk.Revit.DB.Parameter> instanceParameterList)
		{
			// Reads only the linked documents, not the host, into the same dictionary, so a name
			// found in an earlier link keeps its first parameter.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				DocumentSet linkDocuments = getLinkDocuments(document);

				foreach (Document tmpDocument in linkDocuments)
				{
					getAllInstanceParamters(tmpDocument, partTypeID, instanceParameterList);
				}

				return;
			}
		}
		//
		public static List<Element> getVoidElements(Document _document)
		{
			// Returns generic-model instances whose POV UID read back as a non-empty string. If
			// the POV schema is not registered, it returns an empty list before reading any
			// element.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilyInstance));
				filteredElementCollector = filteredElementCollector.OfCategory(BuiltInCategory.OST_GenericModel);


				Autodesk.Revit.DB.ExtensibleStorage.Schema schema = ExtensibleStorageUtils.getInstanceSchema(CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName);
				if (schema == null)
					return new List<Element>();

				var elements = filteredElementCollector.Where(element => ExtensibleStorageUtils.readDataFromInstanceAsString(element as FamilyInstance, CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName) != "");

				List<Element> povElements = elements.ToList();
				if (povElements != null)
					return povElements;
				else
					return new List<Element>();
			}
		}
		//
		public static void getVoidElements(Document document, Dictionary<string, FamilyInstance> voids)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				// Collects every generic-model instance of the document and passes it to the
				// shared filter, which keeps tagged voids and adds them by key.
				List<Element> elements = ElementIter.ElementInstances(document, BuiltInCategory.OST_GenericModel, false);
				getVoidElements(elements, voids);
			}
		}
		//
		public static void getVoidElements(Document document, Dictionary<string, FamilyInstance> voids, ElementId viewId)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				// Same as the whole-document overload, but only for instances collected for the
				// given view.
				List<Element> elements = ElementIter.ElementInstances(document, BuiltInCategory.OST_GenericModel, viewId, false);
				getVoidElements(elements, voids);
			}
		}
		//
		static void getVoidElements(List<Element> elements, Dictionary<string, FamilyInstance> voids)
		{
			// A void already present under the same key is left in place, so across repeated calls
			// the first void stored under a key is the one kept.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Autodesk.Revit.DB.ExtensibleStorage.Schema schema = ExtensibleStorageUtils.getInstanceSchema(CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName);
				var voidElements = elements.Where(element => element is FamilyInstance && ExtensibleStorageUtils.readDataFromInstanceAsString(element as FamilyInstance, CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName) != "");

				var voidInstances = voidElements.Select(element => element as FamilyInstance);
				
				IList<FamilyInstance> voidList = voidInstances.ToList();

				foreach (FamilyInstance element in voidList)
				{
					addVoidElement(element, voids);
				}

				return;
			}
		}
		//
		static IList<FamilyInstance> getVoidInstances(List<Element> elements)
		{
			// Uses the same POV UID test as getVoidElements, but returns the instances instead of
			// adding them to a dictionary; getIntersectedElements relies on it.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Autodesk.Revit.DB.ExtensibleStorage.Schema schema = ExtensibleStorageUtils.getInstanceSchema(CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName);
				var voidElements = elements.Where(element => element is FamilyInstance && ExtensibleStorageUtils.readDataFromInstanceAsString(element as FamilyInstance, CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName) != "");

				var voidInstances = voidElements.Select(element => element as FamilyInstance);

				return voidInstances.ToList();
			}
		}
		//
		static bool addVoidElement(FamilyInstance element, Dictionary<string, FamilyInstance> voids)
		{
			// Returns true only when the void was newly added, and returns false for a null
			// element.
			if (element == null)
				return false;

			FamilyInstance existing = null;
			string povUID = ExtensibleStorageUtils.readDataFromInstanceAsString(element, CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName);

			// The key is the stored POV UID, or the element's own UniqueId when nothing is stored.
			// If two voids carry the same POV UID, only the first is kept.
			string tmpKey = povUID;
			if (string.IsNullOrEmpty(tmpKey))
			{
				tmpKey = element.UniqueId;
			}

            if (!voids.TryGetValue(tmpKey, out existing)) // do not exist in dictionary
			{
                voids.Add(tmpKey, element);

				return true;
			}

			return false;
		}
		//
		public static List<Element> getElements(Document _document, string _symbolName, DataRow dRow)
		{
			// Like the name-only overload, but instances must also meet the POV box built from
			// dRow in this document.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilySymbol));
				filteredElementCollector = filteredElementCollector.OfCategory(BuiltInCategory.OST_GenericModel);
				IEnumerable<Element> elements = filteredElementCollector.Where(element => element.Name == _symbolName);
				List<Element> elemList = elements.ToList();

				Outline boundBox = null;
				// The box is built before the type is looked up, so a row that gives no box
				// returns empty even when the type exists.
				if (!getPovBox(dRow, out boundBox, _document))
					return new List<Element>();

				if (elemList.Count != 0)
				{
					ElementId symbolId = elemList[0].Id;
					FamilyInstanceFilter symbolFilter = new FamilyInstanceFilter(_document, symbolId);

					filteredElementCollector = new FilteredElementCollector(_document);
					filteredElementCollector.WherePasses(symbolFilter);
					
					BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(boundBox);
					// WherePasses narrows this collector in place, so the instance filter and the
					// box filter both apply to ToElements.
					filteredElementCollector.WherePasses(bbFilter);

					IList<Element> instances = filteredElementCollector.ToElements();
					List<Element> result = new List<Element>();

					result.AddRange(instances.Where(e => e.GetTypeId() != ElementId.InvalidElementId));

					return result;
				}
				else
				{
					return new List<Element>();
				}

			}
		}
		//
		public static List<Element> getElements(Document _document, int _partTypeID)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);

				// Gets every provision instance in the whole document by passing an invalid view
				// id to FindFamilyInstances.
				return FindFamilyInstances(_document, ElementId.InvalidElementId, _partTypeID);
			}
		}
		//
		public static List<Element> getElementsByLevels(Document document, List<long> levelIds, int partTypeID)
		{
			// Keeps provisions whose level id, as a number from ElemId.GetValue, is in levelIds.
			// Elements with no level id, or an invalid one, are skipped.
			List<Element> foundElements = new List<Element>();

			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);

                List<Element> elements = FindFamilyInstances(document, ElementId.InvalidElementId, partTypeID);

                ElementId elementLevelId = null;

				foreach (Element el in elements)
				{
					elementLevelId = el.LevelId;
					if (elementLevelId == null || elementLevelId == ElementId.InvalidElementId) continue;
					// find elements from predefined levels.
					
					if (levelIds.Contains(Welvidor.RevitAPI.Element.ElemId.GetValue(elementLevelId))) foundElements.Add(el);
				}

				return foundElements;
			}
		}
		//
		public static List<Element> getElementsByLevels(Document document, List<string> levels, int partTypeID)
		{
			// Compares level names, resolved in the element's own document. That lets FetchElemens
			// apply one list of chosen names to the host and to every link, where the same level
			// has different ids.
			List<Element> foundElements = new List<Element>();

			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);

                List<Element> elements = FindFamilyInstances(document, ElementId.InvalidElementId, partTypeID);

                ElementId elementLevelId = null;

				foreach (Element el in elements)
				{
					elementLevelId = el.LevelId;
					if (elementLevelId == null || elementLevelId == ElementId.InvalidElementId)
						continue;
					// find elements from predefined levels.
					Element level = document.GetElement(elementLevelId);
					// A level id that no longer resolves to an element is treated as not matching.
					if (level != null && levels.Contains(level.Name))
					{
						foundElements.Add(el);
					}
				}

				return foundElements;
			}
		}
		//
		public static List<Element> getElements(Document _document, ElementId viewId, int _partTypeID)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				// Restricts the search to elements visible in the given view.
				return FindFamilyInstances(_document, viewId, _partTypeID);
			}
		}
		//
		public static List<ElementId> FindFamilySumbols(Document _document, int _partTypeID)
		{
			// Collects generic-model and mechanical-equipment types that pass IsValidBWO, to be
			// used as FamilyInstanceFilter inputs.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
				filteredElementCollector = filteredElementCollector.OfClass(typeof(FamilySymbol));
				List<BuiltInCategory> categories = new List<BuiltInCategory>();
				categories.Add(BuiltInCategory.OST_GenericModel);
				categories.Add(BuiltInCategory.OST_MechanicalEquipment);
				filteredElementCollector = filteredElementCollector.WherePasses(new ElementMulticategoryFilter(categories));

				IList<Element> elements = filteredElementCollector.ToElements();

				List<ElementId> elementIdList = new List<ElementId>();
				foreach (var element in elements)
				{
					if (IsValidBWO(element))
						elementIdList.Add(element.Id);
				}

				return elementIdList;
			}
		}
		//
		public static bool IsValidVoid(Element element)
		{
			// Anything that is not a FamilyInstance is never a void.
			if (element == null)
				return false;

			if (!(element is FamilyInstance))
				return false;

			return IsValidVoid(element as FamilyInstance);
		}
		//
		public static bool IsValidVoid(FamilyInstance element)
		{
			// A void is recognised only by a non-empty POV UID in its instance storage; its
			// category and type are not checked here.
			if (element == null)
				return false;

			string povUID = ExtensibleStorageUtils.readDataFromInstanceAsString(element, CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName);

			return (!string.IsNullOrEmpty(povUID));
		}
		//
		public static bool IsValidBWO(FamilyInstance element)
		{
			// An instance counts as a provision exactly when its type does; an instance without a
			// type does not.
			if (element == null)
				return false;

			if (element.Symbol == null)
				return false;

			return IsValidBWO(element.Symbol);
		}
		//
		public static bool IsValidBWO(Element element)
		{
			// The casts give the argument a static type of FamilySymbol or FamilyInstance, so C#
			// calls the specific overload instead of recursing here. Other element kinds return
			// false.
			if (element == null)
				return false;

			if (element is FamilySymbol)
				return IsValidBWO(element as FamilySymbol);
			else if (element is FamilyInstance)
				return IsValidBWO(element as FamilyInstance);

			return false;
		}
		//
		public static bool IsValidBWO(FamilySymbol source)
		{
			// The parameter must exist, be stored as an integer, and equal
			// CPovProperties.magiPartTypeId.
			Autodesk.Revit.DB.Parameter partType = source.LookupParameter("magiPartTypeId");
			return (partType != null && partType.StorageType == StorageType.Integer && partType.AsInteger() == CPovProperties.magiPartTypeId);
		}
		//
		public static List<Element> FindFamilyInstances(Document _document, ElementId viewId, int _partTypeID)
		{
			// Two steps: first find the qualifying types, then collect their instances.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				List<ElementId> idList = FindFamilySumbols(_document, _partTypeID);
				return FindFamilyInstances(_document, viewId, idList);
			}
		}
		//
		public static List<Element> FindFamilyInstances(Document _document, ElementId viewId, List<ElementId> familySymbolIds)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				// With no qualifying types, the result is empty without querying anything.
				if (familySymbolIds.Count > 0)
				{
					List<Element> result = new List<Element>();
					foreach (ElementId symbolId in familySymbolIds)
					{
						FilteredElementCollector filteredElementCollector;

						// A null or invalid view id means the whole document. Otherwise, only
						// elements visible in that view are collected.
						if (viewId != null && viewId != ElementId.InvalidElementId)
						{
							filteredElementCollector = new FilteredElementCollector(_document, viewId);
						}
						else
						{
							filteredElementCollector = new FilteredElementCollector(_document);
						}

						FamilyInstanceFilter symbolFilter;
						symbolFilter = new FamilyInstanceFilter(_document, symbolId);
						filteredElementCollector.WherePasses(symbolFilter);
						
						IList<Element> elements = filteredElementCollector.ToElements();
						// Results are appended in type order, and only instances with a valid type
						// id are kept.
						result.AddRange(elements.Where(e => e.GetTypeId() != ElementId.InvalidElementId));
					}

					return result;
				}
				else
				{
					return new List<Element>();
				}
			}
		}
		//
		public static FamilyInstance getMatchedProvitions(List<Element> provisions, FamilyInstance opening)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				// Returns the first FamilyInstance for which checkPairedIsMatched(provision,
				// opening) holds, or null when the list is null or nothing matches.
				return provisions?.OfType<FamilyInstance>().FirstOrDefault(e => BuildersPairingObjectUtiles.checkPairedIsMatched(e, opening));
			}
		}
		//
		public static FamilyInstance getMatchedOpening(List<FamilyInstance> openings, FamilyInstance provision)
		{
			// First narrows the openings to those whose box meets the provision's POV box, then
			// returns the first one that checkPairedIsMatched accepts for this provision and its
			// POVElement.
			if (provision == null)
				return null;

			POVElement pfvElem;
			List<Element> elementFromList = getIntersectedOpeningList(openings, provision, out pfvElem);

			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				return elementFromList?.OfType<FamilyInstance>().FirstOrDefault(e => BuildersPairingObjectUtiles.checkPairedIsMatched(provision, e, pfvElem));
			}
		}
		//
		public static List<Element> getIntersectedOpeningList(List<FamilyInstance> openings, FamilyInstance provision, out POVElement pfvElem)
		{
			List<Element> elementFromList = new List<Element>();

			Transform transform;
			// Link transforms are looked up by the provision's document title; the host, or any
			// title missing from POVData.LinkedTransform, uses the identity transform.
			if (!POVData.LinkedTransform.TryGetValue(provision.Document.Title, out transform))
			{
				transform = Transform.Identity;
			}

			pfvElem = new POVElement(provision, transform);

			Dictionary<string, Document> documnetMap = new Dictionary<string, Document>();
			Dictionary<string, FamilyInstance> openingMap = new Dictionary<string, FamilyInstance>();

			foreach (var opening in openings)
			{
				Document tmpDocument = opening.Document;
				// Models are grouped by title and voids are keyed by UniqueId, so every model is
				// searched and voids of different models that share an ElementId stay apart.
				string key = tmpDocument.Title;

				Document tmpDocument1;
				// Only the first document seen under a title is searched.
				if (!documnetMap.TryGetValue(key, out tmpDocument1))
				{
					documnetMap.Add(key, tmpDocument);
				}

				string uniqueId = opening.UniqueId;
				FamilyInstance famillyInstance;
				// Duplicate openings are collapsed by UniqueId, so each one is reported at most
				// once.
				if (!openingMap.TryGetValue(uniqueId, out famillyInstance))
				{
					openingMap.Add(uniqueId, opening);
				}
			}

			List<Element> intersectedElements = new List<Element>();

			foreach (Document document in documnetMap.Values)
			{
				// Each distinct model is searched with catchHost false, which returns only
				// POV-tagged voids whose box meets the provision's box.
				intersectedElements.AddRange(getIntersectedElements(document, pfvElem, transform, false));
			}

			foreach (var element in intersectedElements)
			{
				FamilyInstance opening;
				// Voids that intersect but are not in the caller's openings list are ignored, and
				// the result follows the order of the intersection hits.
				if (openingMap.TryGetValue(element.UniqueId, out opening))
				{
					elementFromList.Add(opening);
				}
			}

			return elementFromList;
		}
		//
		public static List<Element> getElements(DocumentSet documents, int partTypeID)
		{
			// Concatenates the provision instances of each document in set order; a null result is
			// skipped.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				List<Element> result = new List<Element>();

				foreach (Document document in documents)
				{
					List<Element> foundElements = getElements(document, partTypeID);
					if (foundElements == null) continue;
					result.AddRange(foundElements);
				}

				return result;
			}
		}
		//
		public static DocumentSet getLinkDocuments(Document _document, out Dictionary<string, Transform> linkedTransform, out Dictionary<string, Document> linkedDoc)
		{
			// Only loaded links count, since an unloaded link has no document. The first instance
			// of each title supplies the transform, and further instances of the same model are
			// ignored.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Dictionary<string, Transform> linkedTransform1 = new Dictionary<string, Transform>();
				Dictionary<string, Document> linkedDoc1 = new Dictionary<string, Document>();

				
				
				IList<Element> linkedElements = getLinkedElements(_document);
				DocumentSet linkedDocuments = new DocumentSet();
				foreach (Element element in linkedElements)
				{
					// getLinkedElements returns RevitLinkInstance elements only, so this cast
					// yields an instance here.
					RevitLinkInstance linkElement = element as RevitLinkInstance;
					Transform tmpTransform = linkElement.GetTransform();
					Document linkedDocument = linkElement.GetLinkDocument();
					if (linkedDocument != null && !linkedTransform1.TryGetValue(linkedDocument.Title, out tmpTransform))
					{
						linkedTransform1.Add(linkedDocument.Title, linkElement.GetTransform());
						linkedDocuments.Insert(linkedDocument);
						linkedDoc1.Add(linkedDocument.Title, linkedDocument);
					}
				}

				linkedTransform = linkedTransform1;
				linkedDoc = linkedDoc1;
				return linkedDocuments;
			}
		}
		//
		public static IList<Element> getLinkedElements(Document _document)
		{
			FilteredElementCollector linkedInstances = new FilteredElementCollector(_document);

			
			// Both OfCategory and OfClass narrow the same collector in place, so the result holds
			// link instances of the Revit-links category.
			linkedInstances.OfCategory(BuiltInCategory.OST_RvtLinks);
			linkedInstances.OfClass(typeof(RevitLinkInstance));
			return linkedInstances.ToElements();
		}
		//
		public static Dictionary<string, Element> getLinkDocsAsElementsWithDocTittle(Document _document)
		{
			// Maps each loaded link title to the first link instance element found for it.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Dictionary<string, Element> elementsList = new Dictionary<string, Element>();
				IList<Element> linkedElements = getLinkedElements(_document);
				foreach (Element element in linkedElements)
				{
					RevitLinkInstance linkElement = element as RevitLinkInstance;
					Document linkedDocument = linkElement.GetLinkDocument();
					Element confElement;
					if (linkedDocument != null && !elementsList.TryGetValue(linkedDocument.Title, out confElement))
					{
						elementsList.Add(linkedDocument.Title, element);
					}
				}

				return elementsList;
			}
		}
		//
		public static DocumentSet getLinkDocuments(Document document)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Dictionary<string, Transform> linkedTransform = new Dictionary<string, Transform>();
				Dictionary<string, Document> linkedDocuments;
				// Discards the transform and document maps and returns only the set of linked
				// documents.
				return getLinkDocuments(document, out linkedTransform, out linkedDocuments);
			}
		}
		//
		public static Dictionary<string, Transform> getLinkDocumentTotalTransforms(Document document, out Dictionary<string, Document> linkedDoc)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Dictionary<string, Transform> linkedTransform = new Dictionary<string, Transform>();
				
				// Returns the first instance's transform per link title, and passes the documents
				// back through linkedDoc under the same titles.
				DocumentSet linkedDocuments2 = getLinkDocuments(document, out linkedTransform, out linkedDoc);

				return linkedTransform;
			}
		}
		//
		public static void getVoidElements(DocumentSet documents, Dictionary<string, FamilyInstance> voids)
		{
			// Fills one dictionary across all documents, so when two documents give the same key,
			// the one processed first keeps it.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				List<Element> result = new List<Element>();

				foreach (Document document in documents)
				{
					getVoidElements(document, voids);
				}

				return;
			}
		}
		//
		public static FamilySymbol findFamily(Document _document, string _familyName, string _path)
		{
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FamilySymbol symbol = null;

				// The family is used only if exactly one family in the model has this name;
				// otherwise it is loaded from _path.
				Family _family = findFamily(_document, _familyName);

				if (_family == null)
				{
					_family = loadFamily(_path, _document);
				}

				// No symbol when the family is neither in the model nor loadable, since loadFamily
				// returns null on failure.
				ISet<ElementId> idSet = _family?.GetFamilySymbolIds();

				// GetFamilySymbolIds is a set, so First() takes whichever type id enumerates
				// first; the family's other types are not considered.
				if (idSet?.Count > 0)
					symbol = _document.GetElement(idSet.First()) as FamilySymbol;

				return symbol;
			}
		}
		//
		static FamilyInstance SearchOpenings(FamilyInstance provision, DocumentSet documentSet, Dictionary<string, FamilyInstance> openings, out string uId)
		{
			FamilyInstance familyInstance = null;

			// Tries three lookups in turn: the provision's own UniqueId as a key, then the VoidUID
			// stored on the provision as a key, then that VoidUID as an element UniqueId in any
			// document of the set.
			uId = provision.UniqueId;
			if (!openings.TryGetValue(uId, out familyInstance))
			{
				// uId is left holding the last key tried, so callers can tell whether the hit came
				// from the UniqueId or the stored VoidUID.
				uId = ExtensibleStorageUtils.readDataFromInstanceAsString(provision, CPovSettings.VoidUIDSchemaGuid, CPovSettings.VoidUIDSchemaName, CPovSettings.VoidUIDSchemaName);
				if (!openings.TryGetValue(uId, out familyInstance))
				{
					Element element = ElementFilterUtils.getElement(documentSet, uId);
					if (element != null)
					{
						familyInstance = element as FamilyInstance;
					}
				}
			}

			return familyInstance;
		}
		//
		public static void AddPairedOpeningOrProvision(Document document, int partTypeId, List<Element> provisions, Dictionary<string, FamilyInstance> openings, Dictionary<ElementId, Element> ListWhichHasNoPairedOpening)
		{
			// Mutates all three collections. openings_copy tracks openings not yet claimed. A
			// paired opening ends up under its provision's UniqueId in openings. provisions gains
			// provisions found from openings. Unpaired provisions go into
			// ListWhichHasNoPairedOpening. Link documents plus the host are searched.
			List<Element> unpairedProvisions = new List<Element>(provisions);
			Dictionary<string, FamilyInstance> openings_copy = new Dictionary<string, FamilyInstance>(openings);

			DocumentSet documentSet = ElementFilterUtils.getLinkDocuments(document);
			documentSet.Insert(document);

            List<Element> intanceElementList = new List<Element>();
            Dictionary<string, FamilyInstance> spareVoids = new Dictionary<string, FamilyInstance>();

			// Try to find matching opening to provision.
			foreach (Element provision in provisions)
			{
				FamilyInstance familyInstance = provision as FamilyInstance;

				string uId;
				FamilyInstance opening = ElementFilterUtils.SearchOpenings(familyInstance, documentSet, openings_copy, out uId);
				if (opening != null)
				{
					unpairedProvisions.Remove(provision);

					// If the hit came from a key already in openings, that opening is just marked
					// as claimed. Otherwise it was found through the document search and is added
					// under the provision's UniqueId.
					if (openings.Keys.Contains(uId))
					{
						openings_copy.Remove(uId);
					}
					else
					{
						openings.Add(familyInstance.UniqueId, opening);
					}

					continue;
				}
				else
				{
					// provision uniqueId not found from openings
					opening = ElementFilterUtils.getMatchedOpening(openings_copy.Select<KeyValuePair<string, FamilyInstance>, FamilyInstance>(d => d.Value).ToList(), familyInstance);
					if (opening != null)
					{
						// If the matched opening is keyed by its own UniqueId, it is re-keyed to
						// the provision's UniqueId, unless the provision already has an entry.
						if (openings_copy.ContainsKey(opening.UniqueId))
						{
							openings_copy.Remove(opening.UniqueId);
							if (!openings.ContainsKey(familyInstance.UniqueId))
							{
								openings.Remove(opening.UniqueId);
								openings.Add(familyInstance.UniqueId, opening);
							}
						}
						else
						{
							// Otherwise the opening's key, usually its POV UID, is found by
							// comparing element ids, then removed from the unclaimed set and
							// re-keyed the same way.
							string key = openings_copy.FirstOrDefault(e => e.Value.Id == opening.Id).Key;
							if (key != null)
							{
								openings_copy.Remove(key);
							}
							if (!openings.ContainsKey(familyInstance.UniqueId))
							{
								openings.Remove(key);
								openings.Add(familyInstance.UniqueId, opening);
							}
						}

						unpairedProvisions.Remove(provision);
					}
				}
			} // foreach end

			// Try to find matching provisions to opening.
			if (unpairedProvisions.Count > 0)
			{
				// Second pass: gathers every void in the host and links, and drops those whose key
				// is already used in openings, so only spare voids can be matched.
				ElementFilterUtils.getVoidElements(documentSet, spareVoids);
				foreach (string key in openings.Keys)
				{
					spareVoids.Remove(key);
				}

				foreach (Element provision in unpairedProvisions)
				{
					FamilyInstance famillyInstance = provision as FamilyInstance;

					string UId;
					FamilyInstance matchedOpenings = ElementFilterUtils.SearchOpenings(famillyInstance, documentSet, spareVoids, out UId);
					if (matchedOpenings != null)
					{
						// A provision paired from spare voids is always added under its own
						// UniqueId, and that void is removed from both pools so it cannot pair
						// twice.
						openings.Add(famillyInstance.UniqueId, matchedOpenings);
						openings_copy.Remove(UId);
						spareVoids.Remove(UId);
					}
					else
					{
						// Geometric fallback among spare voids; the void is removed from
						// spareVoids under its UniqueId, or under whatever key holds its element
						// id.
						matchedOpenings = ElementFilterUtils.getMatchedOpening(spareVoids.Select<KeyValuePair<string, FamilyInstance>, FamilyInstance>(d => d.Value).ToList(), famillyInstance);
						if (matchedOpenings != null)
						{
							openings_copy.Remove(matchedOpenings.UniqueId);
							if (spareVoids.ContainsKey(matchedOpenings.UniqueId))
							{
								spareVoids.Remove(matchedOpenings.UniqueId);
							}
							else
							{
								string key = spareVoids.FirstOrDefault(e => e.Value.Id == matchedOpenings.Id).Key;
								spareVoids.Remove(key);
							}

							openings.Add(famillyInstance.UniqueId, matchedOpenings);
						}
                        else
                        {
                            // Provisions still unmatched after both lookups are recorded once per
                            // ElementId.
                            if (!ListWhichHasNoPairedOpening.ContainsKey(provision.Id))
                            {
                                ListWhichHasNoPairedOpening.Add(provision.Id, provision);
                            }
                        }
					}
				}
			}

			// Try to find unused openings that can be host for provisions.
			if (openings_copy.Count > 0)
			{
				// Third pass: the loop removes entries from openings_copy, so it runs over a
				// snapshot. The POV UID stored on each unclaimed opening is tried as an element
				// UniqueId across all documents; if that yields a FamilyInstance, it is appended
				// to provisions.
				Dictionary<string, FamilyInstance> openingList = new Dictionary<string, FamilyInstance>(openings_copy);
				foreach (var entry in openingList)
				{
					FamilyInstance provision = null;
					FamilyInstance famillyInstance = entry.Value;
					string uID = ExtensibleStorageUtils.readDataFromInstanceAsString(famillyInstance, CPovSettings.POVUIDSchemaGuid, CPovSettings.POVUIDSchemaName, CPovSettings.POVUIDSchemaName);
					Element element = ElementFilterUtils.getElement(documentSet, uID);
					if (element != null)
					{
						provision = element as FamilyInstance;

						if (provision != null)
						{
							provisions.Add(provision);
							openings_copy.Remove(entry.Key);
						}
					}
				}
			}

			// Create virtual provisions to opening.
			if (openings_copy.Count > 0)
			{
				// Fourth pass: every provision in the host and links that is not already in
				// provisions, compared by ElementId, becomes a candidate for the remaining
				// openings.
				List<Element> allProvisions = ElementFilterUtils.getElements(documentSet, partTypeId);
				Dictionary<ElementId, Element> spareProvisions = new Dictionary<ElementId, Element>();
				foreach (Element provision in allProvisions)
				{
					if (provision != null && !spareProvisions.ContainsKey(provision.Id))
					{
						spareProvisions.Add(provision.Id, provision);
					}
				}

				foreach (Element provision in provisions)
				{
					if (provision != null)
					{
						spareProvisions.Remove(provision.Id);
					}
				}


				// openings_copy is only read in this loop; the changes go to openings and
				// spareProvisions, so enumerating it stays valid.
				foreach (var entry in openings_copy)
				{
					FamilyInstance famillyInstance = entry.Value;

					FamilyInstance provision = null;
					// We hope this function always find match between provision and opening
					provision = ElementFilterUtils.getMatchedProvitions(spareProvisions.Values.ToList(), famillyInstance);
					if (provision != null)
					{
						// A matched provision is removed from the candidates, so no two openings
						// get the same one. The opening is re-keyed under that provision's
						// UniqueId unless the key already exists.
						spareProvisions.Remove(provision.Id);
						provisions.Add(provision);
						if (!openings.ContainsKey(provision.UniqueId))
						{
							openings.Remove(entry.Key);
							openings.Add(provision.UniqueId, famillyInstance);
						}
					}
				}
			}
		}
		//
		public static Element getElement(DocumentSet documentSet, string uid)
		{
			// Returns the element from the first document in set order that knows this UniqueId,
			// or null when the set or uid is null or nothing matches.
			if (documentSet == null)
				return null;

			if (uid == null)
				return null;

			foreach (Document document in documentSet)
			{
				Element element = document.GetElement(uid);
				if (element != null)
				{
					return element;
				}
			}

			return null;
		}
		//
		public static string getHostString(Element elem)
		{
			string hostStr = "";

			Category cat = elem.Category;


			// Built-in categories have ids equal to their enum values, so the numeric id casts
			// straight to BuiltInCategory. Categories outside the nine host ones get an empty
			// label.
			switch ((BuiltInCategory)ElemId.GetValue(cat.Id))
			{
				case BuiltInCategory.OST_Walls:
					hostStr = Resources.POVPlugin_046;
					break;
				case BuiltInCategory.OST_Floors:
					hostStr = Resources.POVPlugin_047;
					break;
				case BuiltInCategory.OST_Ceilings:
					hostStr = Resources.POVPlugin_048;
					break;
				case BuiltInCategory.OST_StructuralFraming:
					hostStr = Resources.POVPlugin_052;
					break;
				case BuiltInCategory.OST_StructuralColumns:
					hostStr = Resources.POVPlugin_053;
					break;
				case BuiltInCategory.OST_StructuralFoundation:
					hostStr = Resources.POVPlugin_054;
					break;
				case BuiltInCategory.OST_StructuralTruss:
					hostStr = Resources.POVPlugin_055;
					break;
				case BuiltInCategory.OST_StructuralFramingSystem:
					hostStr = Resources.POVPlugin_056;
					break;
				case BuiltInCategory.OST_Roofs:
					hostStr = Resources.POVPlugin_057;
					break;
				default:
					hostStr = "";
					break;
			}

			return hostStr;
		}
		//
		public static List<Element> FetchElemens(UIDocument uiDocument, Document document, RangeVM settings, int partTypeID, Dictionary<ElementId, Element> ListWhichHasNoPairedOpening, out Dictionary<string, FamilyInstance> elemListVoid)
		{
			// elemListVoid is always a new dictionary. It is filled by selection or void
			// collection and then used for pairing. A range not listed in the switch returns an
			// empty list.
			List<Element> elements = new List<Element>();
			
			elemListVoid = new Dictionary<string, FamilyInstance>();
			using (var m = new MTraceFunc(MBase.GetCurrentMethod()))
			{
				switch (settings.Range)
				{
					// The whole-project range collects provisions and voids from the host and
					// links, but does not call AddPairedOpeningOrProvision.
					case RangeType.Project:
						{
							DocumentSet documentSet = getLinkDocuments(document);
							documentSet.Insert(document);
							elements = getElements(documentSet, partTypeID);
							getVoidElements(documentSet, elemListVoid);
						}
						break;
					case RangeType.SelectionCurrentDocument:
						// Voids picked along with provisions land in elemListVoid during
						// selection, so pairing starts from the voids the user chose.
						elements = selectElements(uiDocument, false, new BWOFilterDocument(uiDocument), Resources.POVPlugin_131, elemListVoid);
                        AddPairedOpeningOrProvision(document, partTypeID, elements, elemListVoid, ListWhichHasNoPairedOpening);
                        break;
					case RangeType.PreSelection:
						elements = selectElements(uiDocument, elemListVoid);
						AddPairedOpeningOrProvision(document, partTypeID, elements, elemListVoid, ListWhichHasNoPairedOpening);
						break;
					case RangeType.View:
						ElementId curViewId = uiDocument.ActiveView?.Id;
						// With no active view, curViewId is null and both provisions and voids are
						// collected from the whole document instead.
						elements = (settings.Range == RangeType.View && (curViewId != null)) ? getElements(document, curViewId, partTypeID) : getElements(document, partTypeID);
						if (settings.Range == RangeType.View && (curViewId != null))
							getVoidElements(document, elemListVoid, curViewId);
						else
							getVoidElements(document, elemListVoid);
						AddPairedOpeningOrProvision(document, partTypeID, elements, elemListVoid, ListWhichHasNoPairedOpening);
						break;
					case RangeType.Levels:
						// Item Text1 values are used as level names. elemListVoid is still empty
						// at the pairing step, so openings come only from stored VoidUIDs resolved
						// in the documents and from the spare-void pass.
						List<string> levels = new List<string>();

						DocumentSet documentSet2 = getLinkDocuments(document);
						documentSet2.Insert(document);
						foreach (SimpleItemVM item in settings.RangeListItems.SelectedItems)
						{
							levels.Add(item.Text1);
						}

						if (levels.Count > 0)
						{
							foreach (Document doc in documentSet2)
							{
								elements.AddRange(getElementsByLevels(doc, levels, partTypeID));
							}
						}

						AddPairedOpeningOrProvision(document, partTypeID, elements, elemListVoid, ListWhichHasNoPairedOpening);
						break;
					case RangeType.SelectionLinkedDocuments:
						// Provisions are picked inside linked models, with the filter and prompt
						// for linked documents.
						elements = selectElements(uiDocument, true, new BWOFilterLinkedDocument(uiDocument), Resources.POVPlugin_130, elemListVoid);
						AddPairedOpeningOrProvision(document, partTypeID, elements, elemListVoid, ListWhichHasNoPairedOpening);

						break;
					case RangeType.Models:
						// Item Text2 values are matched against the titles of every document open
						// in the application, not only the links of this one. If nothing is
						// selected, the result is empty and no pairing runs.
						List<string> modelTitles = new List<string>();
						foreach (SimpleItemVM item in settings.RangeListItems.SelectedItems)
						{
							modelTitles.Add(item.Text2);
						}

						if (modelTitles.Count > 0)
						{
							DocumentSet selectedDocuments = new DocumentSet();
							foreach (Document doc in document.Application.Documents)
							{
								if (modelTitles.Contains(doc.Title))
								{
									selectedDocuments.Insert(doc);
								}
							}

							elements.AddRange(getElements(selectedDocuments, partTypeID));
							getVoidElements(selectedDocuments, elemListVoid);
							AddPairedOpeningOrProvision(document, partTypeID, elements, elemListVoid, ListWhichHasNoPairedOpening);
						}
						break;
				}
			}

			return elements;
		}
		//
		public static Family loadFamily(string path, Document _doc)
		{
			// LoadFamily changes the model, which Revit allows only inside an open transaction.
			// Any exception here, including that one, is swallowed, and null comes back.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				Family family = null;
				try
				{
					var options = new AutomaticFamilyLoadOptions();
					_doc.LoadFamily(path, options, out family);
				}
				catch (Exception)
				{
					return family;
				}

				return family;
			}
		}
		//
		public static FamilyInstance getPairedOpening(Dictionary<string, FamilyInstance> voids, FamilyInstance familyInsPOV, bool searchPairedOpeningInTeklaImportDialog, out string errorMessage)
		{
			// Looks up the void by the provision's UniqueId, then by the VoidUID stored on the
			// provision. A void that is found is removed from voids, so each one is handed out at
			// most once.
			errorMessage = string.Empty;
			FamilyInstance famillyInstanceVoid = null;

			if (!voids.TryGetValue(familyInsPOV.UniqueId, out famillyInstanceVoid))
			{
				string povUID = ExtensibleStorageUtils.readDataFromInstanceAsString(familyInsPOV, CPovSettings.VoidUIDSchemaGuid, CPovSettings.VoidUIDSchemaName, CPovSettings.VoidUIDSchemaName);
				if (voids.TryGetValue(povUID, out famillyInstanceVoid))
				{
					voids.Remove(povUID);
				}
			}
			else
			{
				voids.Remove(familyInsPOV.UniqueId);
			}

            // When the flag is true, only the key lookups run; the result may be null, and no
            // geometric search is made.
            if (searchPairedOpeningInTeklaImportDialog) return famillyInstanceVoid;

			if (famillyInstanceVoid == null)
			{
				try
				{
					// Geometric fallback: the matched void is removed under its own UniqueId.
					// Exceptions are turned into errorMessage, and null is returned instead of
					// throwing.
					famillyInstanceVoid = ElementFilterUtils.getMatchedOpening(voids.Select<KeyValuePair<string, FamilyInstance>, FamilyInstance>(d => d.Value).ToList(), familyInsPOV);
					if (famillyInstanceVoid != null)
					{
						voids.Remove(famillyInstanceVoid.UniqueId);
					}
				}
				catch (Exception e)
				{
					errorMessage = e.Message;
				}
			}

			return famillyInstanceVoid;
		}
		//
		static Family findFamily(Document _document, string _familyName)
		{
			// Returns the family only when exactly one family has this exact name; none or several
			// give null.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
				filteredElementCollector.OfClass(typeof(Family));
				
				IEnumerable<Element> elements = filteredElementCollector.Where(element => element.Name == _familyName);
				List<Element> elemList = elements.ToList();
				if (elemList.Count == 1)
				{
					return elemList[0] as Family;
				}
				
				return null;
			}
		}
		//
		static bool isIntersect(Element hostElem, POVElement povElement, out double volume, Transform transform)
		{
			// Sums over the host's solids the volume each shares with a dummy solid built from the
			// POV. It reports true if any intersection has faces.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				bool intersects = false;

				RevitElementGeomatery geom = new RevitElementGeomatery(hostElem, false, Transform.Identity);

				Solid povSolid = POVData.createDummySolid(povElement, 2);

				List<Solid> modelSolids = geom.solids;
				volume = 0;

				// A host without solids, or a POV without a dummy solid, never intersects, and
				// volume stays 0.
				if (modelSolids.Count == 0 || povSolid == null)
					return false;

				foreach (Solid modelSolid in modelSolids)
				{
					Solid intersectSolid = null;
					try
					{
						// A Boolean operation that throws is logged with the host and POV ids;
						// only that solid is skipped, and the others still count.
						intersectSolid = BooleanOperationsUtils.ExecuteBooleanOperation(modelSolid, povSolid, BooleanOperationsType.Intersect);
					}
					catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
					{
						BWOTrace.WriteLine(MTraceLevel.Exception, "Host " + hostElem.Id + "       POV :" + povElement.id.ToString());
						BWOTrace.WriteLine(MTraceLevel.Exception, ("RevitPOVPlugin/POVData/Write exception:\n" + e.Message));
					}

					if (intersectSolid != null && !intersectSolid.Faces.IsEmpty)
					{
						intersects = true;
						volume += intersectSolid.Volume;
					}
				}

				return intersects;
			}
		}
		//
		static List<Element> getElementFromList(List<Element> _elemList, POVElement povElement, Transform transform)
		{
			// Returns at most one element: the one with the largest summed intersection volume. A
			// zero volume never wins, and ties keep the earlier element. For example, volumes 0.2,
			// 0.5 and 0.5 select the second element.
			using (var m = new MTraceFunc(BWOTrace.TraceId, MBase.GetCurrentMethod()))
			{
				List<Element> result = new List<Element>();
				Element elemWithBiggestIntersection = null;
				double maxVolume = 0.0;

				double volume = 0;
				foreach (Element elem in _elemList)
				{
					if (isIntersect(elem, povElement, out volume, transform))
					{
						if (volume > maxVolume)
						{
							elemWithBiggestIntersection = elem;
							maxVolume = volume;
						}
					}
				}

				if (elemWithBiggestIntersection != null)
					result.Add(elemWithBiggestIntersection);

				return result;
			}
		}
		#endregion
	}
}
