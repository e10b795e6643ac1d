// Stand-in for the CAD host's API (Autodesk.Revit.UI, .UI.Selection, .UI.Events): plain, in-memory; not the host itself.
// Construction API: new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) }; uidoc.Selection.SetElementIds(ids) /
// uidoc.Selection.AddLinkedElement(link, element); new ExternalCommandData(uiapp); new UIControlledApplication()
// (its RibbonPanels list records what the add-in adds).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>
    /// Nothing can be added to this set, so every ElementSet here is empty. Revit's ElementSet has
    /// members such as Insert and Size.
    /// </summary>
    public class ElementSet : IEnumerable<Element>, IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Element> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>
        /// Stays IntPtr.Zero unless a caller sets it, whereas Revit returns the handle of its main
        /// window.
        /// </summary>
        public IntPtr MainWindowHandle { get; set; } = IntPtr.Zero;
        /// <summary>Views are not activated here, so it is not raised.</summary>
        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated;
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document ?? throw new Exceptions.ArgumentNullException("document");
            Selection = new Selection.Selection(document);
        }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView => Document.ActiveView;
        /// <summary>Ids passed to every ShowElements call, in order.</summary>
        public List<IList<ElementId>> ShownElementHistory { get; } = new List<IList<ElementId>>();
        /// <summary>
        /// Nothing is zoomed to or shown, unlike Revit. Only the check that the element exists and
        /// the record in the history remain.
        /// </summary>
        public void ShowElements(ElementId elementId)
        {
            if (Document.GetElement(elementId) == null) throw new Exceptions.ArgumentException("An element to show is not in the document.");
            ShownElementHistory.Add(new List<ElementId> { elementId });
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        // Images are kept in object fields so that the types load where WPF is missing (Mono); only the image accessors need it.
        internal object toolTipImage;
        public System.Windows.Media.ImageSource ToolTipImage { get => (System.Windows.Media.ImageSource)toolTipImage; set => toolTipImage = value; }
    }
    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text) { }
        internal object image, largeImage;
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)image; set => image = value; }
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)largeImage; set => largeImage = value; }
    }
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { AssemblyName = assemblyName; ClassName = className; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }
    public class PulldownButtonData : ButtonData { public PulldownButtonData(string name, string text) : base(name, text) { } }
    public class SplitButtonData : PulldownButtonData { public SplitButtonData(string name, string text) : base(name, text) { } }

    public enum RibbonItemType { PushButton = 0, PulldownButton = 1, SplitButton = 2, Separator = 100 }

    public abstract class RibbonItem
    {
        protected RibbonItem(RibbonItemData data)
        {
            if (data == null) return;
            Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; toolTipImage = data.toolTipImage;
        }
        public string Name { get; protected set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        internal object toolTipImage;
        /// <summary>Whether an image of each kind was set (readable without WPF).</summary>
        public bool HasToolTipImage => toolTipImage != null;
        public bool IsStacked { get; internal set; }
        public abstract RibbonItemType ItemType { get; }
        public override string ToString() => ItemType + " " + Name + " \"" + ItemText + "\"";
    }
    public class RibbonSeparator : RibbonItem
    {
        internal RibbonSeparator() : base(null) { Name = "-"; }
        public override RibbonItemType ItemType => RibbonItemType.Separator;
    }
    public abstract class RibbonButton : RibbonItem
    {
        protected RibbonButton(ButtonData data) : base(data) { image = data.image; largeImage = data.largeImage; }
        internal object image, largeImage;
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)image; set => image = value; }
        public bool HasImage => image != null;
        public bool HasLargeImage => largeImage != null;
    }
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public override RibbonItemType ItemType => RibbonItemType.PushButton;
    }
    public class PulldownButton : RibbonButton
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal PulldownButton(PulldownButtonData data) : base(data) { }
        public override RibbonItemType ItemType => RibbonItemType.PulldownButton;
        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (items.OfType<PushButton>().Any(b => b.Name == buttonData.Name)) throw new Exceptions.ArgumentException("A button named \"" + buttonData.Name + "\" already exists.");
            var b = new PushButton(buttonData); items.Add(b); return b;
        }
        public IList<PushButton> GetItems() => items.OfType<PushButton>().ToList();
        public IList<RibbonItem> Entries => items.AsReadOnly();
    }
    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data) { }
        public override RibbonItemType ItemType => RibbonItemType.SplitButton;
        /// <summary>
        /// Here this is always the first push button, or null if there is none, and it cannot be
        /// set. In Revit, CurrentButton can be set.
        /// </summary>
        public PushButton CurrentButton => GetItems().FirstOrDefault();
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> entries = new List<RibbonItem>();
        internal RibbonPanel(string name, string tab) { Name = name; TabName = tab; }
        public string Name { get; }
        public string TabName { get; }
        /// <summary>Everything added in order, separators included.</summary>
        public IList<RibbonItem> Entries => entries.AsReadOnly();
        public IList<RibbonItem> GetItems() => entries.Where(e => !(e is RibbonSeparator)).ToList();

        RibbonItem Make(RibbonItemData data)
        {
            if (data == null) throw new Exceptions.ArgumentNullException("itemData");
            if (GetItems().Any(i => i.Name == data.Name)) throw new Exceptions.ArgumentException("An item named \"" + data.Name + "\" already exists in the panel.");
            // Data that is neither split-button data nor push-button data fails the cast here with
            // an InvalidCastException, so plain PulldownButtonData throws. Revit's AddItem also
            // takes pulldown data and returns a PulldownButton.
            return data is SplitButtonData s ? new SplitButton(s) : (RibbonItem)new PushButton((PushButtonData)data);
        }
        /// <summary>A split button or a push button.</summary>
        public RibbonItem AddItem(RibbonItemData itemData) { var i = Make(itemData); entries.Add(i); return i; }
        /// <summary>
        /// Only the three-item form exists here; Revit also has a two-item AddStackedItems. Each
        /// item is checked and added before the next, so a bad third item leaves the first two in
        /// the panel.
        /// </summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            var made = new List<RibbonItem>();
            foreach (var d in new[] { item1, item2, item3 }) { var i = Make(d); i.IsStacked = true; made.Add(i); entries.Add(i); }
            return made;
        }
        public void AddSeparator() => entries.Add(new RibbonSeparator());
    }

    public class UIControlledApplication
    {
        public UIControlledApplication() { }
        /// <summary>The application is not kept: nothing reads it back.</summary>
        public UIControlledApplication(ApplicationServices.Application application) { }
        /// <summary>Panels created by the add-in, in order.</summary>
        public List<RibbonPanel> RibbonPanels { get; } = new List<RibbonPanel>();
        /// <summary>A panel on the "Add-Ins" tab.</summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (string.IsNullOrEmpty(panelName)) throw new Exceptions.ArgumentException("The panel name is empty.");
            if (RibbonPanels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("A panel named \"" + panelName + "\" already exists.");
            var p = new RibbonPanel(panelName, "Add-Ins");
            RibbonPanels.Add(p);
            return p;
        }
    }

    /// <summary>A WPF control standing for the host's view preview; it checks that the id is a view of the document.</summary>
    public class PreviewControl : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Nothing is drawn, and neither the document nor the view id is kept. Revit's
        /// PreviewControl shows the view interactively.
        /// </summary>
        public PreviewControl(Document document, ElementId viewId)
        {
            if (document == null) throw new Exceptions.ArgumentNullException("document");
            if (!(document.GetElement(viewId) is View)) throw new Exceptions.ArgumentException("The id is not the id of a view of the document.");
        }
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(View currentActiveView, DB.Events.RevitAPIEventStatus status) { CurrentActiveView = currentActiveView; Status = status; }
        public View CurrentActiveView { get; }
        public DB.Events.RevitAPIEventStatus Status { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>
    /// Only these two kinds exist here. Revit also has kinds such as Face, Edge and PointOnElement.
    /// PickObjects treats any value other than LinkedElement as Element.
    /// </summary>
    public enum ObjectType { Element = 1, LinkedElement = 5 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// The current selection: elements of the document and linked elements (link instance, element of its document).
    /// Picks are answered from it through the filter.
    /// </summary>
    public class Selection
    {
        readonly Document doc;
        readonly List<ElementId> ids = new List<ElementId>();
        readonly List<Tuple<RevitLinkInstance, Element>> linked = new List<Tuple<RevitLinkInstance, Element>>();
        internal Selection(Document doc) { this.doc = doc; }
        public List<string> Prompts { get; } = new List<string>();

        public ICollection<ElementId> GetElementIds() => ids.Where(i => doc.GetElement(i) != null).ToList();
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new Exceptions.ArgumentNullException("elementIds");
            ids.Clear(); linked.Clear();
            foreach (var id in elementIds) if (doc.GetElement(id) != null && !ids.Contains(id)) ids.Add(id);
        }
        /// <summary>Construction API: add an element of a link's document to the selection.</summary>
        public void AddLinkedElement(RevitLinkInstance link, Element linkedElement)
        {
            if (link.GetLinkDocument() != linkedElement.Document) throw new Exceptions.ArgumentException("The element is not in the link's document.");
            linked.Add(Tuple.Create(link, linkedElement));
        }
        public IList<Tuple<RevitLinkInstance, Element>> LinkedElements => linked.AsReadOnly();

        /// <summary>Element: preselected and selected elements the filter allows. LinkedElement: selected linked elements whose link instance and reference the filter allows.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, IList<Reference> pPreSelected)
        {
            Prompts.Add(statusPrompt ?? string.Empty);
            var result = new List<Reference>();
            if (objectType == ObjectType.LinkedElement)
            {
                foreach (var l in linked)
                {
                    if (!l.Item1.IsValidObject || !l.Item2.IsValidObject) continue;
                    var r = new Reference(l.Item1) { LinkedElementId = l.Item2.Id };
                    var bb = l.Item2.get_BoundingBox(null);
                    var point = bb == null ? l.Item1.GetTransform().Origin : l.Item1.GetTransform().OfPoint((bb.Min + bb.Max) / 2);
                    if (selectionFilter.AllowElement(l.Item1) && selectionFilter.AllowReference(r, point)) result.Add(r);
                }
            }
            else
            {
                var candidates = pPreSelected.Where(r => r.LinkedElementId == ElementId.InvalidElementId).Select(r => r.ElementId)
                    .Concat(GetElementIds()).Distinct().Select(doc.GetElement).Where(e => e != null);
                foreach (var e in candidates)
                    if (selectionFilter.AllowElement(e)) result.Add(new Reference(e));
            }
            // When nothing passes the filter, this stub throws OperationCanceledException. That is
            // the exception Revit throws when the user cancels a pick.
            if (result.Count == 0) throw new Exceptions.OperationCanceledException();
            return result;
        }
    }
}
