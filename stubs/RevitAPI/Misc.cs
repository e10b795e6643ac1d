// Stand-in for the CAD host's API (attributes, exceptions, application services, small namespaces): plain, in-memory; not the host itself.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }
    public enum RegenerationOption { Manual = 1 }
    public enum JournalingMode { UsingCommandData }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        /// <summary>
        /// The option is dropped; Revit's attribute keeps it in an Option property, which this stub
        /// lacks.
        /// </summary>
        public RegenerationAttribute(RegenerationOption option) { }
    }
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class JournalingAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped; Revit's attribute keeps it in a Mode property, which this stub
        /// lacks.
        /// </summary>
        public JournalingAttribute(JournalingMode mode) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() : base("The user aborted the pick operation.") { }
    }
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }
    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string name) : base("The input argument \"" + name + "\" of function is null.") { }
    }
    public class InvalidObjectException : InvalidOperationException
    {
        public InvalidObjectException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The session: every open document and the journal comments written.</summary>
    public class Application
    {
        public DocumentSet Documents { get; } = new DocumentSet();
        public List<string> JournalComments { get; } = new List<string>();
        /// <summary>
        /// Settable here and seeded from the operating-system login; Revit's Username is read-only
        /// and gives the user name set in Revit.
        /// </summary>
        public string Username { get; set; } = Environment.UserName;
        /// <summary>Records the comment (without a time stamp: the add-in asks for none).</summary>
        public void WriteJournalComment(string comment, bool timeStamp) { JournalComments.Add(comment); }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus { Succeeded = 0 }
}

// Architecture and Analysis: one type each, so that src's `using` of these namespaces compiles.
namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement { }
}

namespace Autodesk.Revit.DB.Analysis
{
    public enum AnalysisDisplayStyleType { }
}
