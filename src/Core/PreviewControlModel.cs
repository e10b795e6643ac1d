/*
 * Drives a Revit preview pane for a list of 3D views: the constructor fills the view model's view
 * list, subscribes to its view and offset events and shows a first preview. On each view change
 * the selected view is duplicated once into a cached temporary view, clipped by a section box
 * around the selected elements grown by ToleranceOffset millimetres, turned to the last saved
 * camera orientation and wrapped in a new PreviewControl handed to the view model. Offset changes
 * resize that box on the current temporary view, and Dispose deletes every temporary view still
 * present.
 */
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.WPFAPI.ViewModels;
using RevitPOVPlugIn.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using try_UI_model_view.Models;
using RevitUtils = RevitPOVPlugIn.Utils;

namespace RevitPOVPlugIn.Core
{
    internal class PreviewControlModel : IDisposable
    {
        Document m_doc = null;
        /// <summary>
        /// Maps each source view id to the id of its duplicated temporary view, so selecting the
        /// same view again reuses one copy.
        /// </summary>
        private Dictionary<ElementId, ElementId> m_tempViews = null;
        /// <summary>
        /// Elements whose combined bounding box defines the section box; they are also unhidden in
        /// every temporary view.
        /// </summary>
        private List<Element> m_sectionBoxElements = null;

        PreviewWindowVM m_previewVM = null;
        Autodesk.Revit.UI.PreviewControl m_previewCtrl;
        /// <summary>
        /// Camera orientation carried from one preview to the next so switching views keeps the
        /// same viewpoint; null until first captured.
        /// </summary>
        ViewOrientation3D m_previewOrientation;
        /// <summary>
        /// Id of the temporary view currently shown, not of the source view that was selected.
        /// </summary>
        ElementId m_currentPreviewViewId;
        private View tempView;

        public PreviewControlModel(Document doc, PreviewWindowVM previewVM, List<Element> selElements)
        {
            m_doc = doc;
            m_previewCtrl = null;
            m_previewOrientation = null;
            m_currentPreviewViewId = null;
            m_previewVM = previewVM;
            m_tempViews = new Dictionary<ElementId, ElementId>();
            m_sectionBoxElements = selElements;

            createViewList(get3DViews());
            m_previewVM.ViewChanged += onViewChanged;
            m_previewVM.OffsetChanged += OnOffsetChanged;
            // Set before updateView so the first preview already uses the 300 mm minimum padding.
            ToleranceOffset = 300;
            updateView();
        }
        public void Dispose()
        {
            deleteTemporaryViews();
        }

        public List<View> get3DViews()
        {
            List<View> views3D = new List<View>();
            if (null != m_doc && m_doc.IsValidObject)
            {
                FilteredElementCollector viewElems = new FilteredElementCollector(m_doc);
                var foundViews = viewElems.OfClass(typeof(View3D)).ToElements();
                foreach (var view in foundViews)
                {
                    View3D v3d = view as View3D;
                    if (!v3d.IsTemplate)
                        views3D.Add(v3d);
                }
            }
            return views3D;
        }

        /// <summary>
        /// Extra padding in millimetres added on every side of the section box; OnOffsetChanged
        /// keeps it between 300 and 100000.
        /// </summary>
        public double ToleranceOffset { get; set; }

        /// <summary>
        /// Stores the current preview's camera so the next onViewChanged applies it to the newly
        /// shown view.
        /// </summary>
        public void saveViewSettings()
        {
            if (null != m_currentPreviewViewId)
            {
                View3D view3D = m_doc.GetElement(m_currentPreviewViewId) as View3D;
                if (view3D != null)
                {
                    m_previewOrientation = view3D.GetOrientation();
                }
            }
        }

        public void OnLoaded(object param, EventArgs e)
        {
            System.Windows.Controls.Panel.SetZIndex(m_previewCtrl, 1);
            // Unsubscribes itself so the z-order is set only on the first load of this control.
            m_previewCtrl.Loaded -= OnLoaded;
        }
        /// <summary>
        /// True shrinks the padding by 1000 mm and false grows it, clamped to 300..100000; for
        /// example 300 with true gives -700, clamped back to 300, while 300 with false gives 1300.
        /// </summary>
        public void OnOffsetChanged(bool direction)
        {
            if (direction)
            {
                ToleranceOffset -= 1000;
            }
            else
            {
                ToleranceOffset += 1000;
            }
            ToleranceOffset = Math.Min(100000, ToleranceOffset);
            ToleranceOffset = Math.Max(300, ToleranceOffset);

            if (null != tempView)
            {
                View3D view3D = tempView as View3D;
                if (null != view3D)
                {
                    BoundingBoxXYZ box = null;
                    // The box is rebuilt from the elements each time, so a new offset replaces the
                    // previous padding instead of adding to it.
                    if (m_sectionBoxElements.Count > 0)
                    {
                        box = RevitElementGeomatery.boundingBoxOfElements(m_sectionBoxElements, RevitUtils.UnitUtils.mmTofeet(1000));
                    }
                    if (null != box)
                    {
                        double tol = RevitUtils.UnitUtils.mmTofeet(ToleranceOffset);
                        XYZ newMaxXYZ = new XYZ(box.Max.X + tol, box.Max.Y + tol, box.Max.Z + tol);
                        XYZ newMinXYZ = new XYZ(box.Min.X - tol, box.Min.Y - tol, box.Min.Z - tol);
                        box.Max = newMaxXYZ;
                        box.Min = newMinXYZ;
                        view3D.SetSectionBox(box);

                        // Regenerates the document so the changed section box takes effect.
                        m_doc.Regenerate();
                    }
                }
            }
        }

        public void onViewChanged(object param, EventArgs e)
        {
            View selectedView = 
                ElementIterGeneric.FetchElement<View>(m_doc, m_previewVM.SelectedViewId);
            // When the selected id yields no view, the current preview stays as it is.
            if (null == selectedView) return;

            // On the first call no control exists yet, so there is no orientation to save and
            // nothing to dispose.
            if (null != m_previewCtrl)
            {
                if ((m_currentPreviewViewId != ElementId.InvalidElementId) &&
                  (ElemId.GetValue(m_currentPreviewViewId) != ElemId.GetValue(selectedView.Id)))
                {
                    View3D v3d = m_doc.GetElement(m_currentPreviewViewId) as View3D;
                    if (null != v3d)
                        m_previewOrientation = v3d.GetOrientation();
                }

                // The old control is disposed before a replacement is created for the new
                // temporary view.
                m_previewVM.contentCtrlPreview.Dispose();
            }

            tempView = getTemporaryView(selectedView.Id);
            // If no temporary view could be made the method stops here, after the old control has
            // already been disposed.
            if (null == tempView) return;

            BoundingBoxXYZ box = null;
            if(m_sectionBoxElements.Count > 0)
            {
                box = RevitElementGeomatery.boundingBoxOfElements(m_sectionBoxElements, RevitPOVPlugIn.Utils.UnitUtils.mmTofeet(1000));
            }
            if (null != box)
            {
                if (ToleranceOffset > 0)
                {
                     // Converts the millimetre offset to feet and pushes each corner outwards; for
                     // example 300 mm grows every side by about 0.98 ft.
                     var tol = RevitPOVPlugIn.Utils.UnitUtils.mmTofeet(ToleranceOffset);
                     XYZ newMaxXYZ = new XYZ(box.Max.X + tol, box.Max.Y + tol, box.Max.Z + tol);
                    XYZ newMinXYZ = new XYZ(box.Min.X - tol, box.Min.Y - tol, box.Min.Z - tol);
                    box.Max = newMaxXYZ;
                    box.Min = newMinXYZ;
                }

                View3D v3d = tempView as View3D;
                if (null != v3d)
                {
                    v3d.SetSectionBox(box);
                    // The saved orientation is applied only when a section box was set and an
                    // orientation has already been captured.
                    if (null != m_previewOrientation)
                    {
                        v3d.SetOrientation(m_previewOrientation);
                    }
                }
            }

            // Regenerates so the section box and orientation changes are applied before the
            // preview control reads the view.
            m_doc.Regenerate();

            m_previewCtrl = new Autodesk.Revit.UI.PreviewControl(m_doc, tempView.Id);
            m_previewVM.contentCtrlPreview = m_previewCtrl;

            m_doc.Regenerate();

            // Remembers the shown temporary view so its orientation can be saved on the next
            // switch.
            m_currentPreviewViewId = tempView.Id;
        }

        /// <summary>
        /// Returns a cached or newly duplicated copy of the given view with temporary view
        /// properties set, or null when Revit refuses with an InvalidOperationException.
        /// </summary>
        private Autodesk.Revit.DB.View getTemporaryView(ElementId viewId)
        {
            Autodesk.Revit.DB.View view = null;

            try
            {   // if a previously created temp. element exists, return that
                if (m_tempViews.ContainsKey(viewId))
                {
                    view = m_doc.GetElement(m_tempViews[viewId]) as Autodesk.Revit.DB.View;
                    if (null != view && view.IsValidObject)
                    {
                        return view;
                    }
                    else
                    { // delete it from the list
                        // A stale entry whose view is gone or invalid is dropped so a fresh
                        // duplicate is created below.
                        m_tempViews.Remove(viewId);
                    }
                }

                Autodesk.Revit.DB.View currentView = m_doc.GetElement(viewId) as Autodesk.Revit.DB.View;
                ElementId tempViewId = currentView.Duplicate(ViewDuplicateOption.Duplicate);
                view = m_doc.GetElement(tempViewId) as Autodesk.Revit.DB.View;
                // Keyed by the source view id so the lookup above finds this copy next time.
                m_tempViews.Add(currentView.Id, view.Id);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                return null;
            }

            // tweak the temporary view detail level, visibility as desired
            if (view.CanEnableTemporaryViewPropertiesMode())
            {
                //get temporary view properties mode
                view.EnableTemporaryViewPropertiesMode(view.Id);

                // Makes the selected elements visible in the copy even when the source view hides
                // them.
                List<ElementId> unhideEelmIds = new List<ElementId>();
                foreach (Element item in m_sectionBoxElements)
                    unhideEelmIds.Add(item.Id);

                // unhide pov elements
                view.UnhideElements(unhideEelmIds);

                //set detailLevel 
                //Fine detailLevel to demostrate the complexiblity of scene
                view.DetailLevel = ViewDetailLevel.Fine;

                // Hide unnecessary geometry
                Category cateAnnoCrop = m_doc.Settings.Categories.get_Item(BuiltInCategory.OST_CameraSketch);

                // The camera sketch category is hidden only in the temporary view mode and only if
                // the document has that category.
                if (null != cateAnnoCrop)
                {
                    view.HideCategoryTemporary(cateAnnoCrop.Id);
                }
            }

            return view;
        }

        /// <summary>
        /// Looks up a built-in category and throws instead of returning null when the document or
        /// the category is missing.
        /// </summary>
        private Category getCategory(BuiltInCategory catId, Document doc)
        {
            Category cat = null;
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            cat = doc.Settings.Categories.get_Item(catId);

            if (null == cat)
            {
                throw new InvalidOperationException("Category not found from document: "
                  + catId.ToString());
            }

            return cat;
        }

        /// <summary>
        /// Builds a preview for whichever view the view model currently has selected.
        /// </summary>
        private void updateView()
        {
            // update the current preview image
            onViewChanged(this, new EventArgs());
        }
        /// <summary>
        /// Deletes each temporary view that still exists and then empties the map, so a second call
        /// does nothing.
        /// </summary>
        private void deleteTemporaryViews()
        {
            if (m_tempViews == null) return;
            foreach (var viewElemId in m_tempViews.Values)
            {
                Autodesk.Revit.DB.Element view = m_doc.GetElement(viewElemId);
                if ((null != view) && view.IsValidObject)
                    m_doc.Delete(viewElemId);
            }
            m_tempViews.Clear();
        }

        /// <summary>
        /// Lists only non-perspective, unlocked 3D views that pass the edit permission check,
        /// sorted; with none found the view model keeps its previous list.
        /// </summary>
        private void createViewList(List<View> views)
        {
            List<SimpleItemVM> viewItems = new List<SimpleItemVM>();
            foreach (View view in views)
            {
                View3D v3d = view as View3D;
                if (null != v3d && !v3d.IsPerspective && !v3d.IsLocked
                  && RevitUtils.CommonUtil.permissionToEdit(m_doc, view.UniqueId))
                {
                    // Each item pairs the view name with the numeric value of its element id.
                    viewItems.Add(new SimpleItemVM(view.Name, ElemId.GetValue(view.Id)));
                }
            }
            if (viewItems.Count > 0)
            {
                viewItems.Sort();
                m_previewVM.Views = new ListCollectionView(viewItems);
            }
        }
    }
}
