// Stand-in for the CAD host's API (Autodesk.Revit.DB transactions and failures): plain, in-memory; not the host itself.
// A transaction or group takes a snapshot of the document at Start; RollBack restores it.
// Failures posted during a transaction (Document.PostFailure) go to the preprocessor at Commit;
// ProceedWithRollBack, or any error, rolls the transaction back (Commit returns RolledBack).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        readonly string text; readonly FailureSeverity severity; readonly List<ElementId> ids;
        internal FailureMessageAccessor(string text, FailureSeverity severity, ICollection<ElementId> ids)
        {
            this.text = text; this.severity = severity; this.ids = ids.ToList();
        }
        public string GetDescriptionText() => text;
        public FailureSeverity GetSeverity() => severity;
        public ICollection<ElementId> GetFailingElementIds() => ids.ToList();
        public override string ToString() => severity + ": " + text;
    }

    public class FailuresAccessor
    {
        internal readonly List<FailureMessageAccessor> messages;
        internal FailuresAccessor(List<FailureMessageAccessor> messages)
        {
            this.messages = messages;
        }
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();
        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning) throw new Exceptions.ArgumentException("Only warnings can be deleted.");
            messages.Remove(failure);
        }
    }

    /// <summary>
    /// Only the failures preprocessor is kept here. Revit's other failure options, such as
    /// SetForcedModalHandling, have no setter in this stub.
    /// </summary>
    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;
        internal FailureHandlingOptions Copy() => (FailureHandlingOptions)MemberwiseClone();
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor) { preprocessor = failuresPreprocessor; return this; }
        /// <summary>A rollback always clears the failures here; the flag is not kept.</summary>
        public FailureHandlingOptions SetClearAfterRollback(bool clear) { return this; }
    }

    public class Transaction : IDisposable
    {
        readonly Document doc;
        string name;
        Snapshot snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;
        FailureHandlingOptions options = new FailureHandlingOptions();

        public Transaction(Document document) : this(document, null) { }
        public Transaction(Document document, string name)
        {
            doc = document ?? throw new Exceptions.ArgumentNullException("document");
            this.name = name;
        }
        public TransactionStatus GetStatus() => status;
        public FailureHandlingOptions GetFailureHandlingOptions() => options.Copy();
        public void SetFailureHandlingOptions(FailureHandlingOptions failureOptions) { options = failureOptions?.Copy() ?? new FailureHandlingOptions(); }

        public TransactionStatus Start(string transactionName) { name = transactionName; return Start(); }
        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            if (doc.IsLinked) throw new Exceptions.InvalidOperationException("The document is a linked document: transactions cannot be started in it.");
            if (doc.openTransaction != null) throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is open in the document.");
            if (string.IsNullOrEmpty(name)) throw new Exceptions.InvalidOperationException("The transaction has no name.");
            snapshot = doc.TakeSnapshot();
            doc.pendingFailures.Clear();
            doc.openTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            var failures = doc.pendingFailures.ToList();
            doc.pendingFailures.Clear();
            doc.LastFailures.Clear();
            doc.LastFailures.AddRange(failures);
            if (failures.Count > 0)
            {
                var accessor = new FailuresAccessor(failures);
                var result = FailureProcessingResult.Continue;
                if (options.preprocessor != null) result = options.preprocessor.PreprocessFailures(accessor);
                // failures posted while resolving are processed too
                accessor.messages.AddRange(doc.pendingFailures); doc.pendingFailures.Clear();
                if (result == FailureProcessingResult.ProceedWithRollBack ||
                    accessor.messages.Any(m => m.GetSeverity() >= FailureSeverity.Error))
                    return Restore();
            }
            doc.openTransaction = null;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            doc.pendingFailures.Clear();
            return Restore();
        }

        TransactionStatus Restore()
        {
            doc.openTransaction = null;
            return status = snapshot.Restore();
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && doc.openTransaction == this) RollBack();
        }
    }

    /// <summary>
    /// This group is not IDisposable, so it cannot sit in a using block, and an open group is never
    /// rolled back for you. Revit's TransactionGroup is disposable.
    /// </summary>
    public class TransactionGroup
    {
        readonly Document doc;
        string name;
        Snapshot snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;
        public TransactionGroup(Document document) { doc = document ?? throw new Exceptions.ArgumentNullException("document"); }
        public string GetName() => name;
        public void SetName(string newName) { name = newName; }
        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start(string groupName)
        {
            name = groupName;
            if (status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction group has already been started.");
            if (doc.openTransaction != null) throw new Exceptions.InvalidOperationException("A transaction group cannot be started while a transaction is open.");
            snapshot = doc.TakeSnapshot();
            doc.openGroups.Add(this);
            return status = TransactionStatus.Started;
        }
        void CheckEnd()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction group has not been started.");
            if (doc.openTransaction != null) throw new Exceptions.InvalidOperationException("A transaction is still open in the group.");
            if (doc.openGroups.LastOrDefault() != this) throw new Exceptions.InvalidOperationException("An inner transaction group is still open.");
        }
        public TransactionStatus Assimilate() { CheckEnd(); doc.openGroups.Remove(this); return status = TransactionStatus.Committed; }
        public TransactionStatus RollBack()
        {
            CheckEnd();
            doc.openGroups.Remove(this);
            return status = snapshot.Restore();
        }
    }
}
