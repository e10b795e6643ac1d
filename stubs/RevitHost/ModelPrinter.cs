// Stand-in for the host program: prints the documents of a session, one line per element with its parameters indented; not the host itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace RevitHost
{
    /// <summary>
    /// Text dump of documents: "  #id Class "name" [Category] details" then "      param = value" lines
    /// (AsValueString, or AsString for strings), then "      entity Schema.field = value" lines. Points in mm.
    /// </summary>
    public static class ModelPrinter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Print(TextWriter w, Application app)
        {
            foreach (Document d in app.Documents) Print(w, d);
        }

        public static void Print(TextWriter w, Document doc)
        {
            w.WriteLine("Document \"" + doc.Title + "\" path=" + doc.PathName + " workshared=" + B(doc.IsWorkshared) + " linked=" + B(doc.IsLinked)
                + " readOnly=" + B(doc.IsReadOnly) + " modified=" + B(doc.IsModified) + " activeView=" + (doc.ActiveView == null ? "-" : "\"" + doc.ActiveView.Name + "\""));
            if (doc.IsWorkshared)
            {
                var table = doc.GetWorksetTable();
                foreach (var ws in doc.Worksets)
                    w.WriteLine("  workset " + ws.Id + " \"" + ws.Name + "\" open=" + B(ws.IsOpen) + " editable=" + B(ws.IsEditable)
                        + (string.IsNullOrEmpty(ws.Owner) ? "" : " owner=" + ws.Owner) + (table.GetActiveWorksetId() == ws.Id ? " (active)" : ""));
            }
            foreach (var e in doc.Elements) PrintElement(w, doc, e);
            foreach (var f in doc.LastFailures) w.WriteLine("  failure " + f);
        }

        static void PrintElement(TextWriter w, Document doc, Element e)
        {
            var line = "  #" + e.Id + " " + e.GetType().Name + " \"" + e.Name + "\"" + (e.Category != null ? " [" + e.Category.Name + "]" : "");
            switch (e)
            {
                case FamilyInstance fi:
                    line += " symbol=" + (fi.Symbol == null ? "-" : "\"" + fi.Symbol.FamilyName + ":" + fi.Symbol.Name + "\"")
                        + " at " + Mm((fi.Location as LocationPoint)?.Point)
                        + " hand=" + V(fi.HandOrientation) + " facing=" + V(fi.FacingOrientation);
                    if (!fi.UpOrientation.IsAlmostEqualTo(XYZ.BasisZ, 1e-9)) line += " up=" + V(fi.UpOrientation);
                    if (fi.IsFaceBased) line += " face-based";
                    if (fi.Mirrored) line += " mirrored";
                    line += " host=" + Ref(fi.Host);
                    break;
                case HostObject h:
                    if (h.BoxMin != null) line += " box " + Mm(h.BoxMin) + ".." + Mm(h.BoxMax);
                    break;
                case Level l:
                    line += " elevation=" + N(l.Elevation * ModelLoader.MmPerFoot, 1) + " mm";
                    break;
                case RevitLinkInstance li:
                    var ld = li.GetLinkDocument();
                    var t = li.GetTransform();
                    line += " document=" + (ld == null ? "-" : "\"" + ld.Title + "\"") + " origin=" + Mm(t.Origin)
                        + " basisX=" + V(t.BasisX) + " basisY=" + V(t.BasisY) + " basisZ=" + V(t.BasisZ);
                    break;
                case View v:
                    line += " type=" + v.ViewType + (v.IsTemplate ? " template" : "");
                    break;
                case FamilySymbol s:
                    line += " family=\"" + s.FamilyName + "\"" + (s.IsActive ? "" : " inactive");
                    if (s.InstanceParameterTemplates.Count > 0)
                        line += " instanceParams=[" + string.Join(", ", s.InstanceParameterTemplates.Select(p => p.Definition.Name)) + "]";
                    break;
                case Family f:
                    line += " symbols=[" + string.Join(", ", f.GetFamilySymbolIds().Select(doc.GetElement).Where(x => x != null).Select(x => "\"" + x.Name + "\"")) + "]";
                    break;
            }
            if (e.LevelId != ElementId.InvalidElementId && !(e is Level)) line += " level=" + Ref(doc.GetElement(e.LevelId));
            if (doc.IsWorkshared && e.WorksetId != WorksetId.InvalidWorksetId)
                line += " workset=\"" + (doc.GetWorksetTable().GetWorkset(e.WorksetId)?.Name ?? e.WorksetId.ToString()) + "\"";
            if (!string.IsNullOrEmpty(e.Owner)) line += " owner=" + e.Owner;
            w.WriteLine(line);
            w.WriteLine("      uid " + e.UniqueId);

            foreach (Parameter p in e.Parameters)
                w.WriteLine("      " + p.Definition.Name + " = " + ParamValue(p) + (p.IsShared ? "  {" + p.GUID + "}" : "") + (p.IsReadOnly ? "  (read-only)" : ""));
            foreach (var g in e.GetEntitySchemaGuids())
            {
                var schema = Schema.Lookup(g);
                if (schema == null) { w.WriteLine("      entity {" + g + "}"); continue; }
                var entity = e.GetEntity(schema);
                foreach (var field in schema.ListFields())
                {
                    object value;
                    try { value = entity.Get<object>(field); } catch (Exception ex) { value = "<" + ex.GetType().Name + ">"; }
                    w.WriteLine("      entity " + schema.SchemaName + "." + field.FieldName + " = " + FieldValue(value));
                }
            }
        }

        static string ParamValue(Parameter p)
        {
            string s;
            try { s = p.StorageType == StorageType.String ? p.AsString() : p.AsValueString(); }
            catch (Exception ex) { s = "<" + ex.GetType().Name + ": " + ex.Message + ">"; }
            return s == null ? "(none)" : "\"" + s + "\"";
        }

        static string FieldValue(object v)
        {
            if (v == null) return "(null)";
            if (v is string s) return "\"" + s + "\"";
            if (v is IDictionary d) return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => FieldValue(k) + ": " + FieldValue(d[k]))) + "}";
            if (v is IEnumerable en) return "[" + string.Join(", ", en.Cast<object>().Select(FieldValue)) + "]";
            if (v is XYZ p) return V(p);
            if (v is IFormattable f) return f.ToString(null, Inv);
            return v.ToString();
        }

        static string Ref(Element e) => e == null ? "-" : "#" + e.Id + " \"" + e.Name + "\"";
        static string B(bool b) => b ? "yes" : "no";
        /// <summary>A point in feet shown in mm (one decimal).</summary>
        static string Mm(XYZ p) => V(p, ModelLoader.MmPerFoot, 1);
        /// <summary>A vector (four decimals), its coordinates multiplied by scale.</summary>
        static string V(XYZ v, double scale = 1, int decimals = 4) =>
            v == null ? "-" : "(" + N(v.X * scale, decimals) + ", " + N(v.Y * scale, decimals) + ", " + N(v.Z * scale, decimals) + ")";
        static string N(double d, int decimals) { var r = Math.Round(d, decimals); return (r == 0 ? 0 : r).ToString("0." + new string('#', decimals), Inv); }
    }
}
