// Stand-in for the CAD host's API (Autodesk.Revit.DB transactions and failures): plain, in-memory; not the host itself.
// A transaction or group takes a snapshot of the document at Start; RollBack restores it.
// Failures posted during a transaction (Document.PostFailure) go to the preprocessor at Commit;
// ProceedWithRollBack, or an error left unresolved, rolls the transaction back (Commit returns RolledBack).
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
            this.text = text ?? string.Empty; this.severity = severity; this.ids = ids?.ToList() ?? new List<ElementId>();
        }
        public string GetDescriptionText() => text;
        public FailureSeverity GetSeverity() => severity;
        public ICollection<ElementId> GetFailingElementIds() => ids.ToList();
        public bool HasResolutions() => severity == FailureSeverity.Error && ids.Count > 0;
        public override string ToString() => severity + ": " + text;
    }

    public class FailuresAccessor
    {
        readonly Document doc; readonly string transactionName;
        internal readonly List<FailureMessageAccessor> messages;
        internal bool rollBackRequested;
        internal FailuresAccessor(Document doc, string transactionName, List<FailureMessageAccessor> messages)
        {
            this.doc = doc; this.transactionName = transactionName; this.messages = messages;
        }
        public Document GetDocument() => doc;
        public string GetTransactionName() => transactionName;
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();
        public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) => messages.Where(m => m.GetSeverity() == severity).ToList();
        public FailureSeverity GetSeverity() => messages.Count == 0 ? FailureSeverity.None : messages.Max(m => m.GetSeverity());
        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning) throw new Exceptions.ArgumentException("Only warnings can be deleted.");
            messages.Remove(failure);
        }
        public void DeleteAllWarnings() => messages.RemoveAll(m => m.GetSeverity() == FailureSeverity.Warning);
        /// <summary>Marks the failure resolved: it is removed and no longer blocks the commit.</summary>
        public void ResolveFailure(FailureMessageAccessor failure)
        {
            if (!messages.Remove(failure)) throw new Exceptions.ArgumentException("The failure is not in this accessor.");
        }
        public bool IsTransactionBeingCommitted() => true;
        public void RollBackPendingTransaction() { rollBackRequested = true; }
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;
        internal bool clearAfterRollback, forcedModalHandling = true, delayedMiniWarnings;
        internal FailureHandlingOptions Copy() => (FailureHandlingOptions)MemberwiseClone();
        public IFailuresPreprocessor GetFailuresPreprocessor() => preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor) { preprocessor = failuresPreprocessor; return this; }
        public bool GetClearAfterRollback() => clearAfterRollback;
        public FailureHandlingOptions SetClearAfterRollback(bool clear) { clearAfterRollback = clear; return this; }
        public FailureHandlingOptions SetForcedModalHandling(bool forced) { forcedModalHandling = forced; return this; }
        public FailureHandlingOptions SetDelayedMiniWarnings(bool delayed) { delayedMiniWarnings = delayed; return this; }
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
        public bool IsValidObject => doc.IsValidObject;
        public string GetName() => name;
        public void SetName(string newName) { name = newName; }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public FailureHandlingOptions GetFailureHandlingOptions() => options.Copy();
        public void SetFailureHandlingOptions(FailureHandlingOptions failureOptions) { options = failureOptions?.Copy() ?? new FailureHandlingOptions(); }

        public TransactionStatus Start(string transactionName) { name = transactionName; return Start(); }
        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            if (!doc.IsValidObject) throw new Exceptions.InvalidOperationException("The document is closed.");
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
                var accessor = new FailuresAccessor(doc, name, failures);
                var result = FailureProcessingResult.Continue;
                if (options.preprocessor != null) result = options.preprocessor.PreprocessFailures(accessor);
                // failures posted while resolving are processed too
                accessor.messages.AddRange(doc.pendingFailures); doc.pendingFailures.Clear();
                if (result == FailureProcessingResult.ProceedWithRollBack || accessor.rollBackRequested ||
                    accessor.messages.Any(m => m.GetSeverity() >= FailureSeverity.Error))
                    return Restore();
            }
            doc.openTransaction = null;
            snapshot = null;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            doc.pendingFailures.Clear();
            return Restore();
        }
        public TransactionStatus RollBack(FailureHandlingOptions failureOptions) => RollBack();

        TransactionStatus Restore()
        {
            snapshot.Restore();
            snapshot = null;
            doc.openTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && doc.openTransaction == this) RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        readonly Document doc;
        string name;
        Snapshot snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;
        public TransactionGroup(Document document) : this(document, null) { }
        public TransactionGroup(Document document, string name) { doc = document ?? throw new Exceptions.ArgumentNullException("document"); this.name = name; }
        public bool IsValidObject => doc.IsValidObject;
        public bool IsFailureHandlingForcedModal { get; set; } = true;
        public string GetName() => name;
        public void SetName(string newName) { name = newName; }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus Start(string groupName) { name = groupName; return Start(); }
        public TransactionStatus Start()
        {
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
        public TransactionStatus Assimilate() { CheckEnd(); doc.openGroups.Remove(this); snapshot = null; return status = TransactionStatus.Committed; }
        public TransactionStatus Commit() => Assimilate();
        public TransactionStatus RollBack()
        {
            CheckEnd();
            snapshot.Restore();
            snapshot = null;
            doc.openGroups.Remove(this);
            return status = TransactionStatus.RolledBack;
        }
        public void Dispose()
        {
            if (status != TransactionStatus.Started) return;
            if (doc.openTransaction != null) doc.openTransaction.Dispose();
            while (doc.openGroups.LastOrDefault() is TransactionGroup g && g != this) g.Dispose();
            RollBack();
        }
    }

    public class SubTransaction : IDisposable
    {
        readonly Document doc; Snapshot snapshot; TransactionStatus status = TransactionStatus.Uninitialized;
        public SubTransaction(Document document) { doc = document; }
        public TransactionStatus Start()
        {
            if (doc.openTransaction == null) throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            snapshot = doc.TakeSnapshot(); return status = TransactionStatus.Started;
        }
        public TransactionStatus Commit() { snapshot = null; return status = TransactionStatus.Committed; }
        public TransactionStatus RollBack() { snapshot.Restore(); snapshot = null; return status = TransactionStatus.RolledBack; }
        public TransactionStatus GetStatus() => status;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }
}
