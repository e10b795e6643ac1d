/*
 * Holds three strings, a name, a value and a group, in settable properties with no validation or
 * behavior of its own.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Analysis;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.Exceptions;

namespace RevitPOVPlugIn.Core
{
    public class ParameterItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Group { get; set; }

        /// <summary>
        /// The empty constructor leaves all three properties null, so callers must handle a missing
        /// name, value or group.
        /// </summary>
        public ParameterItem()
        {

        }
    }
}
